using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for code that is not a MonoBehaviour, on one object that lives across scenes.
/// </summary>
public class CoroutineTaskManager : MonoBehaviour
{
	public enum STATE
	{
		Empty,
		Wait,
		Run,
		Sleep,
	}

	private static CoroutineTaskManager Instance;

	private static CoroutineTaskManager Get()
	{
		if(Instance == null)
		{
			GameObject go = new GameObject("CoroutineTaskManager");
			DontDestroyOnLoad(go);
			Instance = go.AddComponent<CoroutineTaskManager>();
		}
		return Instance;
	}

	public static Coroutine AddTask(IEnumerator task)
	{
		return Get().StartCoroutine(task);
	}

	public static void ClearTasks()
	{
		if(Instance != null) Instance.StopAllCoroutines();
	}
}
