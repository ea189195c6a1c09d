// Stand-ins for the project's NGUI sprite add-ons: UISpriteColor (tints the sprites under it and
// can force their alpha), UISpriteColorGroup, UISpriteFrame and UIDynamicSprite (a sprite with an
// offset rectangle). They hold and pass on their state; nothing is drawn.
using UnityEngine;

public class UISpriteColor : MonoBehaviour
{
	private Color mColor = Color.white;
	private float mAlpha = 1f;
	private float mForceAlpha = 1f;

	public bool IsInited { get; private set; }

	public void Init()
	{
		IsInited = true;
		Apply();
	}

	public Color Color
	{
		get { return mColor; }
		set { mColor = value; Apply(); }
	}

	public float Alpha
	{
		get { return mAlpha; }
		set { mAlpha = value; Apply(); }
	}

	/// <summary>Multiplies the alpha of every sprite under this object.</summary>
	public float ForceAlpha
	{
		get { return mForceAlpha; }
		set { mForceAlpha = value; Apply(); }
	}

	public void ForceUpdate(Color color)
	{
		mColor = color;
		Apply();
	}

	private void Apply()
	{
		Color c = mColor;
		c.a = mColor.a * mAlpha * mForceAlpha;
		foreach (UIWidget w in GetComponentsInChildren<UIWidget>(true)) w.color = c;
	}
}

public class UISpriteColorGroup : MonoBehaviour
{
	public bool IsInited { get; private set; }

	public void Init()
	{
		foreach (UISpriteColor c in GetComponentsInChildren<UISpriteColor>(true))
		{
			if (!c.IsInited) c.Init();
		}
		IsInited = true;
	}
}

public class UISpriteFrame : MonoBehaviour
{
	public bool IsInited { get; private set; }

	public void Init()
	{
		IsInited = true;
	}
}

public class UIDynamicSprite : UISprite
{
	private Rect mOffsetRect;

	/// <summary>The part of the sprite shown, in pixels of the sprite.</summary>
	public Rect OffsetRect
	{
		get { return mOffsetRect; }
		set { mOffsetRect = value; }
	}

	/// <summary>Shows the whole sprite again.</summary>
	public void ResetUV()
	{
		UIAtlas.Sprite s = sprite;
		mOffsetRect = s != null ? new Rect(0f, 0f, s.outer.width, s.outer.height) : new Rect(0f, 0f, 0f, 0f);
	}
}
