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
	// Read from the object on first use, as a cache filled in the inspector starts out.
	private Transform mTransform;
	private UISprite mSprite;
	private Animation mAnimation;
	private AnimationState mDefaultAnimState;

	public Transform transform { get { Cache(); return mTransform; } }
	public UISprite sprite { get { Cache(); return mSprite; } }
	public Animation animation { get { Cache(); return mAnimation; } }
	public AnimationState defaultAnimState { get { Cache(); return mDefaultAnimState; } }

	public static implicit operator bool(UICache cache)
	{
		return null != cache && null != cache.gameObject;
	}

	private void Cache()
	{
		if(null != mTransform || null == target) return;
		mTransform = target.transform;
		mSprite = target.GetComponent<UISprite>();
		mAnimation = target.animation;
		mDefaultAnimState = (null != mAnimation && null != mAnimation.clip) ? mAnimation[mAnimation.clip.name] : null;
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
		mTransform = null;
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
		mAnimation.clip = clip;
		mDefaultAnimState = state;
	}
}
