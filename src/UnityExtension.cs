using System;
using UnityEngine;

/// <summary>
/// Helpers over the engine: hiding a transform without deactivating it (so scripts keep running),
/// waking inactive objects, destroying and unloading, and quitting.
/// </summary>
public static class UnityExtension
{
	// A hidden transform is scaled to zero; showing it gives back the scale it had.
	private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Transform, object> HiddenScales
		= new System.Runtime.CompilerServices.ConditionalWeakTable<Transform, object>();

	// Ver2 hides by moving the transform out of the screen, so it nests with HideTransform.
	private const float Ver2Offset = 100000f;

	public static void HideTransform(this Transform t)
	{
		if(IsHideTransform(t)) return;
		HiddenScales.AddOrUpdate(t, t.localScale);
		t.localScale = Vector3.zero;
	}

	public static void ShowTransform(this Transform t)
	{
		object scale;
		if(!IsHideTransform(t)) return;
		t.localScale = HiddenScales.TryGetValue(t, out scale) ? (Vector3)scale : Vector3.one;
		HiddenScales.Remove(t);
	}

	public static bool IsHideTransform(this Transform t)
	{
		return t.localScale == Vector3.zero;
	}

	public static void HideTransformVer2(this Transform t)
	{
		if(t.localPosition.x < Ver2Offset / 2f) t.localPosition += new Vector3(Ver2Offset, 0f, 0f);
	}

	public static void ShowTransformVer2(this Transform t)
	{
		if(Ver2Offset / 2f <= t.localPosition.x) t.localPosition -= new Vector3(Ver2Offset, 0f, 0f);
	}

	/// <summary>Runs Awake on an inactive object (so its Close calls work) and leaves it as it was.</summary>
	public static void ForceAwake(this GameObject go)
	{
		bool active = go.activeSelf;
		go.SetActive(true);
		go.SetActive(active);
	}

	/// <summary>Plays the default clip; from its start again when restart or when it is not playing.</summary>
	public static void ForcePlay(this Animation anim, bool restart)
	{
		if(restart || !anim.isPlaying)
		{
			anim.Stop();
			anim.Play();
		}
	}

	/// <summary>Stops the animation, put back at its start when rewind.</summary>
	public static void ForceStop(this Animation anim, bool rewind)
	{
		if(rewind && anim.clip != null) anim[anim.clip.name].normalizedTime = 0f;
		anim.Stop();
	}

	public static Vector2 xy(this Vector3 v)
	{
		return new Vector2(v.x, v.y);
	}

	public static void Destroy(this UnityEngine.Object obj)
	{
		if(obj) UnityEngine.Object.Destroy(obj);
	}

	public static void Unload(this UnityEngine.Object obj)
	{
		Destroy(obj);
	}

	public static void UnloadUnusedAndGC()
	{
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	public static void Quit2()
	{
		// Everything is destroyed first so NGUI's OnDestroy runs before the application ends.
		foreach(Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if(t.parent == null) UnityEngine.Object.DestroyImmediate(t.gameObject);
		}
		Application.Quit();
	}
}
