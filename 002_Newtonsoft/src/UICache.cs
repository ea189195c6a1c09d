using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// An inspector slot for one UI object that keeps its transform, sprite, animation and the state of
/// its default clip at hand, and plays, shows and hides it.
/// </summary>
[Serializable]
public class UICache
{
	[SerializeField]
	private GameObject target;

	public UICache()
	{
	}

	public UICache(GameObject go)
	{
		Rebuild(go);
	}

	public GameObject gameObject { get { return target; } }
	public Transform transform { get; private set; }
	public UISprite sprite { get; private set; }
	public Animation animation { get; private set; }
	public AnimationState defaultAnimState { get; private set; }

	public static implicit operator bool(UICache cache)
	{
		return null != cache && null != cache.gameObject;
	}

	private void Cache()
	{
		if(null != transform || null == target) return;
		transform = target.transform;
		sprite = target.GetComponent<UISprite>();
		animation = target.animation;
		defaultAnimState = (null != animation && null != animation.clip) ? animation[animation.clip.name] : null;
	}

	/// <summary>Reads the components of go again and leaves it shown or hidden.</summary>
	public void Rebuild(GameObject go, bool visible)
	{
		Rebuild(go);
		go.SetActive(visible);
	}

	public void Rebuild(bool visible)
	{
		Rebuild(target, visible);
	}

	public void Rebuild(GameObject go)
	{
		target = go;
		transform = null;
		Cache();
	}

	/// <summary>true: shows the object and plays its clip from the start. false: hides it.</summary>
	public void AnimationPlayAndShow(bool play)
	{
		Cache();
		if(!play)
		{
			target.SetActive(false);
			return;
		}
		target.SetActive(true);
		animation.Stop();
		animation.Play();
	}

	/// <summary>Hides the object once its animation has finished.</summary>
	public void AnimationAutoHide()
	{
		Cache();
		CoroutineTaskManager.AddTask(HideWhenDone());
	}

	private IEnumerator HideWhenDone()
	{
		while(target && animation && animation.isPlaying)
		{
			yield return null;
		}
		if(target) target.SetActive(false);
	}

	public void ChangeAnimByClip(AnimationClip clip)
	{
		Cache();
		if(null == animation.GetClip(clip.name)) animation.AddClip(clip, clip.name);
		ChangeAnimByClipAndState(clip, animation[clip.name]);
	}

	public void ChangeAnimByClipAndState(AnimationClip clip, AnimationState state)
	{
		Cache();
		animation.clip = clip;
		defaultAnimState = state;
	}
}
