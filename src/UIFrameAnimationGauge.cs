/*
 * Drives a horizontal gauge whose visible width is WidthFull times a 0–1 Value, and cycles the
 * gauge sprite through a list of atlas frames. Init, run from Awake, resolves each prefixed frame
 * name in the sprite's atlas, takes WidthFull from the first frame and draws once. Setting Value
 * or Width, calling SetFrame, or calling Animate every frame while playing all end in UpdateGauge.
 * UpdateGauge resizes the sprite and decoration and places or hides the tail.
 */
using System.Collections.Generic;
using UnityEngine;


public class UIFrameAnimationGauge : MonoBehaviour
{
    public UIDynamicSprite Sprite;
	public UICache SpriteCache { get; private set; }
	public string FramePrefex = string.Empty;
    public UICache Tail;
    public string[] FrameNames;
    public FastArray<UIAtlas.Sprite> Frames;
    public FastArray<string> FrameNameCompletes;
    public bool IsNameChange;
    public float FrameSec = (1f / 60f);
    public int CurrentIndex;

    private float mValue = 1f;
    public float Value
    {
        get
        {
            return this.mValue;
        }
        set
        {
            this.mValue = Mathf.Clamp01(value);
			// Mathf.Clamp01 passes NaN through unchanged, so NaN is mapped to an empty gauge here.
			if (float.IsNaN(this.mValue)) { this.mValue = 0f; }
            this.mWidth = this.WidthFull * this.mValue;
            this.UpdateGauge();
        }
    }
    public float WidthFull = 100f;

    private float mWidth = 100f;

    public float Width
    {
        get
        {
            return this.mWidth;
        }
        set
        {
            // Converts a pixel width to a fraction. With WidthFull 100, Width = 50 gives Value
            // 0.5, and Width = 150 clamps to 1.
            this.Value = value / this.WidthFull;
        }
    }
    public UIDynamicSprite Decoration;
	public UICache DecorationCache { get; private set; }
    public float DecorationPaddingStart;
    public float DecorationPaddingLast;
    public void UpdateGauge()
    {
        // Frames stays null until Init finds at least one frame name. Until then, no visuals
        // change, even though Value is still stored.
        if (null == this.Frames) { return; }
        {
            var region = this.Sprite.OffsetRect;
            region.width = this.mWidth;
            this.Sprite.OffsetRect = region;
            var cache = this.SpriteCache.transform;
            {
                var scale = cache.localScale;
                scale.x = this.mWidth;
                cache.localScale = scale;
            }
        }
        if (null != this.Tail && this.Tail.gameObject)
        {
            // The tail is placed at the sprite's x plus the filled width. It is shown only for a
            // partly filled gauge and hidden at exactly 0 or 1.
            if ( 0f < this.Value && this.Value < 1f)
            {
                var pos = this.Tail.transform.localPosition;
                pos.x = this.SpriteCache.transform.localPosition.x + this.mWidth;
                this.Tail.transform.localPosition = pos;
                if (!this.Tail.gameObject.activeSelf)
                {
                    this.Tail.gameObject.SetActive(true);
                }
            }
            else
            {
                if (this.Tail.gameObject.activeSelf)
                {
                    this.Tail.gameObject.SetActive(false);
                }
            }
        }
        if (null != this.Decoration)
        {
            if ( 0f < this.Value)
            {
                // なぜか切れることがあるので、マックスの時は適当に増やす
                var width = this.DecorationPaddingStart + this.mWidth + (this.Value == 1f ? this.DecorationPaddingLast : 0f);
                {
                    var region = this.Decoration.OffsetRect;
                    region.width = width;
                    this.Decoration.OffsetRect = region;
                    var cache = this.DecorationCache.transform;
                    {
                        var scale = cache.localScale;
                        scale.x = width;
                        cache.localScale = scale;
                    }
                }
                if (!this.DecorationCache.gameObject.activeSelf)
                {
                    this.DecorationCache.gameObject.SetActive(true);
                }
            }
            else
            {
                if (this.DecorationCache.gameObject.activeSelf)
                {
                    this.DecorationCache.gameObject.SetActive(false);
                }
            }
		}
    }

    void Awake()
    {
        this.Init();
    }

    void Start()
    {
    }

    public void Init()
    {
        this.SpriteCache = new UICache(this.Sprite.gameObject);
        if (null != this.Decoration) { this.DecorationCache = new UICache(this.Decoration.gameObject); }
        if (null != this.FrameNames && 0 < this.FrameNames.Length)
        {
            this.Frames = new FastArray<UIAtlas.Sprite>(this.FrameNames.Length);
            this.FrameNameCompletes = new FastArray<string>(this.FrameNames.Length);
            var atlas = this.Sprite.atlas;
            for (int i = 0, end = this.FrameNames.Length; i < end; ++i)
            {
                var name = this.FramePrefex + this.FrameNames[i];
                this.FrameNameCompletes.Add(name);
                int idx = atlas.FindSpriteIndex(name);
                // Names missing from the atlas keep a null slot, so indices still line up with
                // FrameNames and FrameNameCompletes.
                this.Frames.Add(idx != -1 ? atlas.spriteList[idx] : null);
            }
            // Requires the first frame name to resolve in the atlas, because its outer width
            // becomes the full gauge width. mWidth is then rebuilt from the current Value.
            this.WidthFull = this.Frames[0].outer.width;
            this.mWidth = this.WidthFull * this.Value;
            if (null != this.Tail && this.Tail.gameObject)
            {
                this.Tail.Rebuild(this.Tail.gameObject.activeSelf);
            }
            this.UpdateGauge();
        }
    }

    public bool IsPlaying { get; private set; }
    /// <summary>
    /// Only sets the index and does not redraw the sprite. The first frame Animate shows is
    /// therefore startIdx + 1, wrapping to 0.
    /// </summary>
    public void Play(int startIdx)
    {
        this.IsPlaying = true;
        this.CurrentIndex = startIdx;
        this.DeltaSum = 0f;
    }
    public void Stop()
    {
        this.IsPlaying = false;
        this.DeltaSum = 0f;
    }
    
    private float DeltaSum;
    /// <summary>
    /// The owner must call this every frame, since the component has no Update. Reaching FrameSec
    /// resets the accumulator to zero instead of subtracting, so at most one frame advances per
    /// call and leftover time is dropped.
    /// </summary>
    public void Animate()
    {
		if (!this.IsPlaying) { return; }
        if (this.Frames != null && 1 < this.Frames.Count)
        {
            this.DeltaSum += Time.deltaTime;
            if (this.DeltaSum >= this.FrameSec)
            {
                this.DeltaSum = 0f;
                int next = this.CurrentIndex + 1;
                if (next >= this.Frames.Count)
                {
                    next = 0;
                }
                this.SetFrame(next, false);
            }
        }
    }
    public void SetFrame(int idx, bool force)
    {
        if (null != this.Frames)
        {
			if (force || idx != this.CurrentIndex)
			{
				this.CurrentIndex = idx;
				// IsNameChange selects the frame by its full name string. Otherwise the cached
				// atlas entry is assigned, and a name missing from the atlas keeps the current
				// sprite while the UV and gauge size are still refreshed.
				if (this.IsNameChange)
				{
					this.Sprite.spriteName = this.FrameNameCompletes[idx];
				}
				else
				{
					var frame = this.Frames[idx];
					if (null != frame)
					{
						this.Sprite.sprite = frame;
					}
				}
				this.Sprite.ResetUV();
				this.UpdateGauge();
			}
        }
    }
}
