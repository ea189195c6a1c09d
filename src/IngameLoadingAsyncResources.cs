/*
 * Holds seven in-game UI atlas references on an object that Awake marks with DontDestroyOnLoad, so
 * it outlives scene changes.
 */
using UnityEngine;

public class IngameLoadingAsyncResources : MonoBehaviour
{
    public UIAtlas IngameAtlas1;
    public UIAtlas IngameAtlas2;
    public UIAtlas IngameAtlas3;
    public UIAtlas IngameAtlas4;
    public UIAtlas IngameAtlas5;
    public UIAtlas IngameAtlas6;
    public UIAtlas IngameAtlas7;

    private void Awake()
    {
        DontDestroyOnLoad(this);
    }
}
