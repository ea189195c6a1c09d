/*
 * Holds an IngameAutoSync reference on an object kept across scene loads.
 */
using UnityEngine;

public class IngameLoadingAsyncAutoSyncObj : MonoBehaviour
{
    public IngameAutoSync Obj;

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
