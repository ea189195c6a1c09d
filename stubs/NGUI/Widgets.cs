// Stand-in for the NGUI interface library's widgets (UIWidget, UILabel, UISprite, UITexture,
// UIAtlas, UIPanel, UIRoot, UICamera, UIDraggablePanel): they hold their state and draw nothing.
// UITexture's SetTexture* members (a project patch of NGUI) load through WWWFile.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Widgets here only hold what callers set; UITexture.Load passes WWWFile a callback that sets
/// mainTexture and, if asked, the scale when loading succeeds, or calls onFail otherwise, and an
/// empty url calls onFail at once and returns null.
/// </summary>
public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] private Color mColor = Color.white;
	[SerializeField] private Pivot mPivot = Pivot.Center;

	public Color color { get { return mColor; } set { mColor = value; } }
	public float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int depth { get; set; }
	public bool isChanged { get; set; }
	public Transform cachedTransform { get { return transform; } }
	public virtual Texture mainTexture { get; set; }

	public virtual void MakePixelPerfect()
	{
		Texture t = mainTexture;
		if(t != null) transform.localScale = new Vector3(t.width, t.height, 1f);
	}
}

public class UILabel : UIWidget
{
	[SerializeField] private string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>Size in characters: the longest line and the number of lines.</summary>
	public Vector2 relativeSize
	{
		get
		{
			string[] lines = mText.Split('\n');
			int longest = 0;
			foreach(string line in lines) longest = Math.Max(longest, line.Length);
			return new Vector2(longest, lines.Length);
		}
	}
}

public class UIAtlas : MonoBehaviour
{
	[Serializable]
	public class Sprite
	{
		public string name = "";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	public List<Sprite> spriteList = new List<Sprite>();
	private Texture mTexture;

	/// <summary>A placeholder atlas has a blank 1024x1024 texture.</summary>
	public Texture texture
	{
		get { if(mTexture == null) mTexture = new Texture2D(1024, 1024); return mTexture; }
		set { mTexture = value; }
	}

	public int FindSpriteIndex(string name)
	{
		return spriteList.FindIndex(s => s.name == name);
	}

	public Sprite GetSprite(string name)
	{
		int index = FindSpriteIndex(name);
		return index < 0 ? null : spriteList[index];
	}
}

public class UISprite : UIWidget
{
	[SerializeField] private string mSpriteName = "";

	public UIAtlas atlas { get; set; }

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }

	public UIAtlas.Sprite sprite
	{
		get { return atlas == null ? null : atlas.GetSprite(mSpriteName); }
		set { mSpriteName = value == null ? "" : value.name; }
	}
}

public class UITexture : UIWidget
{
	/// <summary>Loads url (kept in the download folder as file) and shows it; onFail runs if it fails.</summary>
	public WWWFile.Result SetTexture(string url, string file, Action onFail = null)
	{
		return Load(url, file, false, false, onFail);
	}

	/// <summary>As SetTexture, kept in the folder the system may clear.</summary>
	public WWWFile.Result SetTextureForTemporary(string url, string file, Action onFail = null)
	{
		return Load(url, file, true, false, onFail);
	}

	public WWWFile.Result SetTexture_MakePixelPerfect(string url, string file, Action onFail = null)
	{
		return Load(url, file, false, true, onFail);
	}

	/// <summary>query: "url=...&amp;file=..."</summary>
	public WWWFile.Result SetTextureWithQuery(string query, bool makePixelPerfect, Action onFail)
	{
		Dictionary<string, string> q = UriQuery.Parse(query);
		string url, file;
		q.TryGetValue("url", out url);
		q.TryGetValue("file", out file);
		return Load(url, file, false, makePixelPerfect, onFail);
	}

	private WWWFile.Result Load(string url, string file, bool temporary, bool makePixelPerfect, Action onFail)
	{
		WWWFile.OnResultCallback done = delegate(WWWFile.Result ret)
		{
			if(this == null) return;
			if(ret.Value.IsSucceed && ret.Value.Texture != null)
			{
				mainTexture = ret.Value.Texture;
				if(makePixelPerfect) MakePixelPerfect();
			}
			else if(onFail != null)
			{
				onFail();
			}
		};
		if(string.IsNullOrEmpty(url))
		{
			if(onFail != null) onFail();
			return null;
		}
		return temporary
			? WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, url, file, false, false, false, done)
			: WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, url, file, false, false, false, done);
	}
}

public class UIPanel : MonoBehaviour
{
	/// <summary>
	/// Empty in this stub, while NGUI's Refresh rebuilds the panel's draw calls.
	/// </summary>
	public void Refresh() { }
	public void ResetRoot() { }
}

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 640;
}

public class UICamera : MonoBehaviour
{
	public bool allowMultiTouch = false;
}

public class UIDraggablePanel : MonoBehaviour
{
	/// <summary>
	/// A zero-size box at the panel's position, while NGUI computes the bounds of the widgets under
	/// the panel.
	/// </summary>
	public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

	public void ResetPosition()
	{
		transform.localPosition = Vector3.zero;
	}
}
