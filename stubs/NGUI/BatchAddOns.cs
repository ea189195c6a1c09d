// Stand-ins for the project's batched sprite add-ons (UIBatchSprite, UIBatchPolySprite,
// UIBatchSpriteSorter): each frame the caller asks for one cache per id, fills its position, UVs
// and colour, and ends the frame with a rendering order. The caches and the order are kept for
// real; no mesh is built or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBatchSpriteSorter : MonoBehaviour
{
	private int mOrder;

	/// <summary>Number of batches ordered in the current frame.</summary>
	public int Count { get; private set; }

	public void BeginUpdate()
	{
		Count = 0;
		mOrder = 0;
	}

	/// <summary>The drawing order of the next batch ended in this frame.</summary>
	public int UpdateRenderingOrder()
	{
		Count++;
		return mOrder++;
	}

	public void EndUpdate()
	{
	}
}

/// <summary>The caches of one batch, one per id, reused from frame to frame.</summary>
public abstract class UIBatchCaches<T> : MonoBehaviour where T : UIBatchSprite.SpriteCache, new()
{
	private readonly Dictionary<int, T> mCaches = new Dictionary<int, T>();
	private readonly List<int> mRendered = new List<int>();

	/// <summary>Ids drawn in the last finished frame, in the order they were asked for.</summary>
	public List<int> Rendered { get; private set; }
	public int RenderingOrder { get; private set; }

	public void BeginUpdate()
	{
		mRendered.Clear();
	}

	public UIBatchSprite.SpriteCache RenderSprite(int id)
	{
		T cache;
		if (!mCaches.TryGetValue(id, out cache))
		{
			cache = new T();
			cache.id = id;
			mCaches.Add(id, cache);
		}
		mRendered.Add(id);
		return cache;
	}

	public void EndUpdate(int renderingOrder)
	{
		RenderingOrder = renderingOrder;
		Rendered = new List<int>(mRendered);
	}
}

public class UIBatchSprite : UIBatchCaches<UIBatchSprite.DefaultSpriteCache>
{
	public class SpriteCache
	{
		public int id;
		public Color color = Color.white;
	}

	public class DefaultSpriteCache : SpriteCache
	{
		public Vector2 pos;
		public Vector2 size;
		public Rect uv;
		public int sprIdx { get; private set; }

		public DefaultSpriteCache()
		{
			sprIdx = -1;
		}

		public void UpdatePosition(Vector2 pos, Vector2 size, UIWidget.Pivot pivot)
		{
			this.size = size;
			this.pos = pos;
			if (pivot == UIWidget.Pivot.BottomLeft) this.pos = new Vector2(pos.x + size.x * 0.5f, pos.y + size.y * 0.5f);
		}

		public void UpdateUV(UIBatchSprite batch, int sprIdx)
		{
			this.sprIdx = sprIdx;
			UIAtlas atlas = batch.atlas;
			uv = (atlas != null && sprIdx >= 0 && sprIdx < atlas.spriteList.Count) ? atlas.spriteList[sprIdx].outer : new Rect(0f, 0f, 0f, 0f);
		}
	}

	public UIAtlas atlas;
	public UIWidget.Pivot SpriteDefaultPivot = UIWidget.Pivot.Center;
}

public class UIBatchPolySprite : UIBatchCaches<UIBatchPolySprite.PolyCache>
{
	[Serializable]
	public class UVSet
	{
		public Rect UV = new Rect(0f, 0f, 1f, 1f);
	}

	/// <summary>Up to three quads of four vertices each.</summary>
	public class PolyCache : UIBatchSprite.SpriteCache
	{
		public Vector2[] pos = new Vector2[12];
		public Vector2[] uv = new Vector2[12];
		public int start;
		public int count;
	}

	public UVSet[] UVSets;
}
