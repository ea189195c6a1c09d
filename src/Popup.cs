/*
 * Shows dialog popups built from prefabs under GamePanels.Instance.Popups, keeping one instance
 * per resource name in Map and tracking shown popups in Opened and Focused. Get loads and
 * instantiates a prefab from Resources. Open stores the Params and callback and runs Build, or
 * defers Build to Start when the component has not started yet. Build fills the icon, title,
 * messages, buttons and image from Params, hides the scene behind when asked, and reveals the
 * popup. Close swaps the result buffers, calls the callback and OnClose, then later destroys the
 * instance unless it was reopened meanwhile.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

////////////////////////////////////////////////////////////////

/// <summary>
/// 汎用ポップアップ
/// </summary>
public class Popup : MonoBehaviour
{
	public const string STR_BASE = @"Prefabs/Popup/";
	
	/// <summary>
	/// Set to true by Get each time a new prefab is loaded; nothing in this class resets it.
	/// </summary>
	public static bool IsGarbagePopupResources = false;
	private static bool Active_ = true;
	
	/// <summary>
	/// Cache keyed by the name passed to Get. Entries leave it when a closed popup is destroyed, or
	/// all at once in CloseAll.
	/// </summary>
	public static Dictionary<string, Popup> Map = new Dictionary<string, Popup>(16);
	/// <summary>
	/// Shared buffer that always starts with STR_BASE; Get truncates it back to that prefix before
	/// appending a name.
	/// </summary>
	public static StringBuilder SBPathMaker = new StringBuilder(STR_BASE, 1024);			//パス保存用StringBuilder
	
	public bool IsOpened { get; private set; }
	/// <summary>
	/// Static count across all popups: raised by every Open and lowered by every Close that gets
	/// past the IsOpened guard.
	/// </summary>
	public static int OpenCount { get; private set; }
	/// <summary>
	/// Per-instance count that decides destruction. Open raises it before its own nested Close
	/// lowers it, so reopening an open popup leaves it at 1 and the pending destroy check sees a
	/// positive value.
	/// </summary>
	public int ThisOpenCount { get; private set; }

	public UICache Base { get; private set; }

	public Popup.OnResultCallback Callback { get; protected set; }
	public static Popup Focused { get; protected set; }
	/// <summary>
	/// Created lazily by RegistOpened and set to null by CloseAll.
	/// </summary>
	public static LinkedList<Popup> Opened { get; protected set; }
	
	public UICache Bg;
	public float BgDefaultHeight = 0.0f;
	
	public UICache IconBase;
	public UISprite Icon;
	
	public UICache TitleBase;
	public UILabel TitleLabel;
	public UICache MessageBase;
	public UILabel[] MessageLabel;
	public UICache ImageBase;
	public UITexture Image;

	public UICache BtnOkBase;
	public UILabel BtnOkLabel;

	public UICache BtnCancelBase;
	public UILabel BtnCancelLabel;

	public UICache BtnXBase;
	
	public UIWidget BlindWidget;

	public UIDraggablePanel DraggablePanel;
	public UICache DraggableArea;
	public float DraggableAreaBottomPadding = 0.0f;
	
	protected Popup.Params ParamBuffer;
	protected Popup.Result RetBuffer;
	/// <summary>
	/// Second result buffer. Close swaps it with RetBuffer, so a callback that reopens this popup
	/// writes into a clean buffer while the caller still holds the old one.
	/// </summary>
	private Popup.Result RetBufferTemp;
	
	/// <summary>
	/// Held while the instance lives and cleared when it is destroyed.
	/// </summary>
	private GameObject savePrefab;
	private string saveName;

	public bool IsAutoSetup;

	/// <summary>
	/// Adds a popup once; a repeated Build on the same instance does not duplicate it.
	/// </summary>
	private static void RegistOpened(Popup pop)
	{
		if(null==Opened)
		{
			Opened = new LinkedList<Popup>();
		}
		
		if(!Opened.Contains(pop))
		{
			Opened.AddLast(pop);
		}
	}

	private static void UnregistOpened(Popup pop)
	{
		if(null!=Opened)
		{
			Opened.Remove(pop);
		}
	}
	
	/// <summary>
	/// Setting this shows or hides the whole popup layer. For every live opened popup with
	/// isInvisibleScene, the scene is hidden while popups are active and shown while they are not.
	/// Dead entries (destroyed Unity objects) are dropped during the walk.
	/// </summary>
	public static bool Active
	{
		get
		{
			return Active_;
		}
		set
		{
			if(Active_!=value)
			{
				Active_ = value;
				
				if(value)
				{
					GamePanels.Instance.Popups.ShowTransform();
				}
				else
				{
					GamePanels.Instance.Popups.HideTransform();
				}
				
				if(null!=Opened)
				{
					LinkedListNode<Popup> node = Opened.First;
					while(null!=node)
					{
						if(node.Value)
						{
							if(node.Value.ParamBuffer.isInvisibleScene)
							{
								if(value)
								{
									SceneManager.HideScene();
								}
								else
								{
									SceneManager.ShowScene();
								}
							}
							
							node = node.Next;
						}
						else
						{
							// The next node is read before Remove, because a removed node no
							// longer links to the rest of the list.
							LinkedListNode<Popup> temp = node;
							node = node.Next;
							Opened.Remove(temp);
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// With isAbort, callbacks are skipped; otherwise each popup reports a result. Afterwards
	/// Opened and Map are emptied even for popups whose destroy check has not run yet.
	/// </summary>
	public static void CloseAll(bool isAbort)
	{
		if(null!=Opened)
		{
			LinkedListNode<Popup> node = Opened.First;
			while(null!=node)
			{
				Popup popup = node.Value;
				// The next node is taken before closing, so the walk does not depend on what the
				// close and its callback do to the list.
				node = node.Next;
				
				if(popup)
				{
					if(isAbort)
					{
						popup.Abort();
					}
					else
					{
						popup.Close();
					}
				}
			}
			
			Opened.Clear();
			Opened = null;
		}

		Map.Clear();
	}

	private void Awake()
	{
		// Base must exist before Open, which calls Base.gameObject.SetActive.
		Base = new UICache(gameObject);
		
		// Both buffers come from AllocResultType, so a subclass result type is used for the swap
		// in Close as well.
		RetBuffer = this.AllocResultType();
		RetBuffer.Clear();

		RetBufferTemp = this.AllocResultType();
		RetBufferTemp.Clear();

		this.MakeTouchLock();

		this.OnAwake();
	}

	//表示範囲以外のタッチを受け止める
	private void MakeTouchLock()
	{
		GameObject go = new GameObject("touch_lock");
		go.transform.parent = transform;
		
		Vector3 localPos = Vector3.zero;
		localPos.z = 100.0f;
		
		go.transform.localPosition = localPos;

		Vector3 localScale = Vector3.one;
		localScale.x = 999999.0f;
		localScale.y = 999999.0f;
		
		go.transform.localScale = localScale;

		BoxCollider col = go.AddComponent<BoxCollider>();
	}

	private bool IsStart = false;

	/// <summary>
	/// OnStart runs before any build that Open requested earlier, so subclass setup is ready when
	/// OnBuild runs.
	/// </summary>
	private void Start()
	{
		this.IsStart = true;

		this.OnStart();

		if(this.IsBuild)
		{
			this.IsBuild = false;
			this.Build();
		}
	}

	private void Build()
	{
		// The popup stays hidden while its content changes and is shown at the end.
		if(!Base.transform.IsHideTransform())
		{
			Base.transform.HideTransform();
		}

		// A sprite object takes precedence over the icon name; with neither, the icon is hidden.
		if(null!=ParamBuffer.iconSprite)
		{
			this.IconSprite = ParamBuffer.iconSprite;
			this.IconVisible = true;
		}
		else
		{
			this.IconName = ParamBuffer.icon;
			this.IconVisible = !string.IsNullOrEmpty(this.IconName);
		}
		
		this.TitleText = ParamBuffer.title;
		this.TitleVisible = !string.IsNullOrEmpty(this.TitleText);
		
		this.ResetIconTitlePosition();
		
		this.MessageTextClear();
		// A non-empty messageList takes precedence over message and makes the message area visible
		// even if every entry is empty. Each empty entry hides its own label through
		// MessageTextSet.
		if(null!=ParamBuffer.messageList && 0<ParamBuffer.messageList.Length)
		{
			for(int i=0;i<ParamBuffer.messageList.Length;i++)
			{
				this.MessageTextSet(i, ParamBuffer.messageList[i]);
			}
			
			this.MessageVisible = true;
		}
		else
		{
			this.MessageText = ParamBuffer.message;
			this.MessageVisible = !string.IsNullOrEmpty(this.MessageText);
		}

		// An image button is shown regardless of its text; a text button is shown only when it has
		// text.
		if(ParamBuffer.btnOkIsImage)
		{
			this.BtnOkVisible = true;
		}
		else
		{
			this.BtnOkText = ParamBuffer.btnOkText;
			this.BtnOkVisible = !string.IsNullOrEmpty(this.BtnOkText);
		}

		if(ParamBuffer.btnCancelIsImage)
		{
			this.BtnCancelVisible = true;
		}
		else
		{
			this.BtnCancelText = ParamBuffer.btnCancelText;
			this.BtnCancelVisible = !string.IsNullOrEmpty(this.BtnCancelText);
		}

		this.BtnXVisible = ParamBuffer.useBtnX;
		
		// A URI query takes precedence over a texture. In that branch ImageVisible is left
		// untouched.
		if(!string.IsNullOrEmpty(ParamBuffer.textureUriQuery))
		{
			this.SetImageUriQuery(ParamBuffer.textureUriQuery, ParamBuffer.textureMakePixelPerfect);
		}
		else
		{
			this.ImageTexture = ParamBuffer.texture;
			this.ImageVisible = null != this.ImageTexture;
			
			if(Image && ParamBuffer.texture && ParamBuffer.textureMakePixelPerfect)
			{
				Image.MakePixelPerfect();
			}
		}

		if(BlindWidget)
		{
			BlindWidget.enabled = ParamBuffer.useBlind;
		}

		// Close mirrors this with ShowScene under the same condition.
		if(ParamBuffer.isInvisibleScene && Active)
		{
			SceneManager.HideScene();
		}

		//継承先の初期化
		this.OnBuild();
		
		// Registration and focus come after OnBuild, so a subclass sees the previous Focused value
		// during OnBuild.
		RegistOpened(this);
		Focused = this;
		
		if(DraggablePanel)
		{
			this.UpdateDragArea();
		}
		
		if(!ParamBuffer.isFastRepaint)
		{
			// Unless isFastRepaint is set, ShowTransform is not called here but inside the lambda
			// handed to Wait.Active.
			Wait.Active(0.1f, true, h =>
			{
				Base.transform.ShowTransform();
				return;
			});
		}
		else
		{
			Base.transform.ShowTransform();
		}
	}
	
	public string IconName
	{
		get
		{
			if(null!=this.Icon)
			{
				return this.Icon.spriteName;
			}
			return string.Empty;
		}
		set
		{
			if(null!=this.Icon)
			{
				this.Icon.spriteName = (null!=value) ? value : string.Empty;
			}
		}
	}
	public UIAtlas.Sprite IconSprite
	{
		get
		{
			if(null!=this.Icon)
			{
				return this.Icon.sprite;
			}
			return null;
		}
		set
		{
			if(null!=this.Icon)
			{
				this.Icon.sprite = value;
			}
		}
	}
	public bool IconVisible
	{
		get
		{
			if(null!=this.IconBase && null!=this.IconBase.gameObject)
			{
				return this.IconBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.IconBase && null!=this.IconBase.gameObject)
			{
				this.IconBase.gameObject.SetActive(value);
			}
		}
	}
	
	public string TitleText
	{
		get
		{
			if(null!=this.TitleLabel)
			{
				return this.TitleLabel.text;
			}
			return string.Empty;
		}
		set
		{
			if(null!=this.TitleLabel)
			{
				this.TitleLabel.text = (null!=value) ? value : string.Empty;
			}
		}
	}
	public bool TitleVisible
	{
		get
		{
			if(null!=this.TitleBase && null!=this.TitleBase.gameObject)
			{
				return this.TitleBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.TitleBase && null!=this.TitleBase.gameObject)
			{
				this.TitleBase.gameObject.SetActive(value);
			}
		}
	}
	
	/// <summary>
	/// Places the icon and title side by side around the centre, only when both are present and
	/// visible. Example: a title relativeSize.x of 200 and an icon scale x of 40 give size.x 240
	/// and an x of -120+40 = -80. The icon's right edge and the title's left edge meet there.
	/// </summary>
	public void ResetIconTitlePosition()
	{
		if(Icon && this.IconVisible && TitleLabel && this.TitleVisible)
		{
			Icon.pivot = UIWidget.Pivot.Right;
			TitleLabel.pivot = UIWidget.Pivot.Left;

			Vector2 size = TitleLabel.relativeSize;
			float x = Icon.cachedTransform.localScale.x;
			size.x += x;

			Vector3 iconPos = IconBase.transform.localPosition;
			Vector3 titlePos = TitleBase.transform.localPosition;
			titlePos.x = iconPos.x = -(size.x/2.0f)+x;

			IconBase.transform.localPosition = iconPos;
			TitleBase.transform.localPosition = titlePos;
		}
	}
	
	public string MessageText
	{
		get
		{
			return this.MessageTextAt(0);
		}
		set
		{
			this.MessageTextSet(0, value);
		}
	}
	public void MessageTextClear()
	{
		if(null!=MessageLabel)
		{
			for(int i=0;i<MessageLabel.Length;i++)
			{
				if(MessageLabel[i])
				{
					MessageLabel[i].gameObject.SetActive(false);
				}
			}
		}
	}
	/// <summary>
	/// The label hides itself when its text is empty. An idx at or past the array length, or a
	/// missing label, is ignored.
	/// </summary>
	public void MessageTextSet(int idx, string text)
	{
		if(null!=MessageLabel && idx<MessageLabel.Length && null!=MessageLabel[idx])
		{
			MessageLabel[idx].text = (null != text) ? text : string.Empty;
			MessageLabel[idx].gameObject.SetActive(!string.IsNullOrEmpty(MessageLabel[idx].text));
		}
	}
	public string MessageTextAt(int idx)
	{
		if(null!=MessageLabel && idx<MessageLabel.Length && null!=MessageLabel[idx])
		{
			return MessageLabel[idx].text;
		}
		return string.Empty;
	}
	public bool MessageVisible
	{
		get
		{
			if(null!=this.MessageBase && null!=MessageBase.gameObject)
			{
				return MessageBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.MessageBase && null!=MessageBase.gameObject)
			{
				MessageBase.gameObject.SetActive(value);
			}
		}
	}

	public string BtnOkText
	{
		get
		{
			if(null!=this.BtnOkLabel)
			{
				return this.BtnOkLabel.text;
			}
			return string.Empty;
		}
		set
		{
			if(null!=this.BtnOkLabel)
			{
				this.BtnOkLabel.text = (null!=value) ? value : string.Empty;
			}
		}
	}
	public bool BtnOkVisible
	{
		get
		{
			if(null!=this.BtnOkBase && null!=this.BtnOkBase.gameObject)
			{
				return this.BtnOkBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.BtnOkBase && null!=this.BtnOkBase.gameObject)
			{
				this.BtnOkBase.gameObject.SetActive(value);
			}
		}
	}
	
	public CommonButton BtnOkAsCommon
	{
		get
		{
			if(null!=this.BtnOkBase && null!=this.BtnOkBase.gameObject)
			{
				return this.BtnOkBase.gameObject.GetComponent<CommonButton>();
			}
			return null;
		}
	}
	
	/// <summary>
	/// Checks the CommonButton first, then the UIButton. The getter returns true when the base
	/// exists but has neither component, and false when the base is missing.
	/// </summary>
	public bool BtnOkEnable
	{
		get
		{
			if(null!=this.BtnOkBase && null!=this.BtnOkBase.gameObject)
			{
				CommonButton btn = this.BtnOkAsCommon;
				if(btn)
				{
					return btn.IsEnable;
				}
				
				UIButton btn2 = this.BtnOkBase.gameObject.GetComponent<UIButton>();
				if(btn2)
				{
					return btn2.isEnabled;
				}
				
				return true;
			}
			return false;
		}
		set
		{
			if(null!=this.BtnOkBase && null!=this.BtnOkBase.gameObject)
			{
				CommonButton btn = this.BtnOkAsCommon;
				if(btn)
				{
					btn.IsEnable = value;
				}
				else
				{
					UIButton btn2 = this.BtnOkBase.gameObject.GetComponent<UIButton>();
					if(btn2)
					{
						btn2.isEnabled = value;
					}
				}
			}
		}
	}
	
	public string BtnCancelText
	{
		get
		{
			if(null!=this.BtnCancelLabel)
			{
				return this.BtnCancelLabel.text;
			}
			return string.Empty;
		}
		set
		{
			if(null!=this.BtnCancelLabel)
			{
				this.BtnCancelLabel.text = (null!=value) ? value : string.Empty;
			}
		}
	}
	public bool BtnCancelVisible
	{
		get
		{
			if(null!=this.BtnCancelBase && null!=this.BtnCancelBase.gameObject)
			{
				return this.BtnCancelBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.BtnCancelBase && null!=this.BtnCancelBase.gameObject)
			{
				this.BtnCancelBase.gameObject.SetActive(value);
			}
		}
	}

	public CommonButton BtnCancelAsCommon
	{
		get
		{
			if(null!=this.BtnCancelBase && null!=this.BtnCancelBase.gameObject)
			{
				return this.BtnCancelBase.gameObject.GetComponent<CommonButton>();
			}
			return null;
		}
	}
	
	public bool BtnCancelEnable
	{
		get
		{
			if(null!=this.BtnCancelBase && null!=this.BtnCancelBase.gameObject)
			{
				CommonButton btn = this.BtnCancelAsCommon;
				if(btn)
				{
					return btn.IsEnable;
				}
				
				UIButton btn2 = this.BtnCancelBase.gameObject.GetComponent<UIButton>();
				if(btn2)
				{
					return btn2.isEnabled;
				}
				
				return true;
			}
			return false;
		}
		set
		{
			if(null!=this.BtnCancelBase && null!=this.BtnCancelBase.gameObject)
			{
				CommonButton btn = this.BtnCancelAsCommon;
				if(btn)
				{
					btn.IsEnable = value;
				}
				else
				{
					UIButton btn2 = this.BtnCancelBase.gameObject.GetComponent<UIButton>();
					if(btn2)
					{
						btn2.isEnabled = value;
					}
				}
			}
		}
	}

	public bool BtnXVisible
	{
		get
		{
			if(null!=this.BtnXBase && null!=this.BtnXBase.gameObject)
			{
				return this.BtnXBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.BtnXBase && null!=this.BtnXBase.gameObject)
			{
				this.BtnXBase.gameObject.SetActive(value);
			}
		}
	}

	public Texture ImageTexture
	{
		get
		{
			if(null!=this.Image)
			{
				return this.Image.mainTexture;
			}
			return null;
		}
		set
		{
			if(null!=this.Image)
			{
				this.Image.mainTexture = value;
			}
		}
	}
	public bool ImageVisible
	{
		get
		{
			if(null!=this.ImageBase && null!=this.ImageBase.gameObject)
			{
				return this.ImageBase.gameObject.activeSelf;
			}
			return false;
		}
		set
		{
			if(null!=this.ImageBase && null!=this.ImageBase.gameObject)
			{
				this.ImageBase.gameObject.SetActive(value);
			}
		}
	}
	public void SetImageUriQuery(string query, bool isMakePixelPerfect)
	{
		if(null!=this.Image)
		{
			this.Image.SetTextureWithQuery(query, isMakePixelPerfect, null);
		}
	}
	
	public bool Blind
	{
		get
		{
			if(null!=this.BlindWidget)
			{
				return this.BlindWidget.enabled;
			}
			return false;
		}
		set
		{
			if(null!=this.BlindWidget)
			{
				this.BlindWidget.enabled = value;
			}
		}
	}

	/// <summary>
	/// ResetPosition runs before the bounds are read, so the size is measured from the reset
	/// layout. DraggableArea is then scaled to that size plus DraggableAreaBottomPadding on y.
	/// </summary>
	public virtual void UpdateDragArea()
	{
		if(DraggablePanel)
		{
			DraggablePanel.ResetPosition();
			
			Bounds bounds = DraggablePanel.bounds;
			Vector2 size = bounds.size;
			size.y += DraggableAreaBottomPadding;
			
			DraggableArea.transform.localScale = size;
		}
	}

	private bool IsBuild = false;

	/// <summary>
	/// Reopening an open popup first closes it, which fires the old callback with the old result
	/// before the new one is stored.
	/// </summary>
	public void Open(Popup.Params param, Popup.OnResultCallback callback)
	{
		++OpenCount;
		++ThisOpenCount;

		if(this.IsOpened)
		{
			this.Close();
		}

		this.IsOpened = true;
		this.Callback = callback;

		this.Base.gameObject.SetActive(true);

		this.ParamBuffer = param;
		
		// Before Start has run, only the IsBuild flag is set, and Start performs the build.
		if(this.IsStart)
		{
			this.Build();
		}
		else
		{
			this.IsBuild = true;
		}
	}

	public void Close()
	{
		if(!this.IsOpened)
		{
			return;
		}

		this.IsOpened = false;

		//表示を消す
		this.Base.transform.HideTransform();

		//戻り値の作成と再帰呼び出しに対する対処
		OnResultCallback callback = this.Callback;
		// Callback is cleared before it is invoked, so a callback that closes or reopens this
		// popup does not receive the result again.
		this.Callback = null;
		
		Result ret = this.RetBuffer;			//戻り値を作る(スタック対処のため保持しておいて変数を入れ替える)
		this.RetBuffer = this.RetBufferTemp;
		this.RetBufferTemp = ret;

		//コールバック
		if(null!=callback)
		{
			// The result is cleared only after the callback and OnClose, so both can read it.
			callback(this, ret);
		}
		
		//継承先の処理
		this.OnClose();

		//データのクリア
		ret.Clear();

		//カウント操作
		--OpenCount;
		
		if(ParamBuffer.isInvisibleScene && Active)
		{
			SceneManager.ShowScene();
		}

		// Lowered last; the lambda below destroys the popup only if no Open has raised this count
		// again by the time it runs.
		--ThisOpenCount;

		Wait.Active(0.1f, false, h =>
		{
			if(0>=ThisOpenCount)
			{
				ParamBuffer = null;
				// The Map key is the name passed to Get, the same key Get used in Map.Add.
				Popup.Map.Remove(saveName);
				this.savePrefab = null;
				UnregistOpened(this);
				if(Focused==this)
				{
					Focused = null;
				}
				
				this.gameObject.Destroy();
			}
			return;
		});
	}

	//Popup側の操作でOKとしてパネルを終了させたいときに使用
	public void Ok()
	{
		if(!this.IsOpened)
		{
			return;
		}
		
		// isUserAction false marks the result as coming from code rather than a click.
		RetBuffer.isOk = true;
		RetBuffer.isUserAction = false;
		this.Close();
	}

	//Popup側の操作でパネルを終了させて、返事を無視したいときに使用
	public void Abort()
	{
		if(!this.IsOpened)
		{
			return;
		}

		// With Callback cleared, Close skips the callback, but OnClose still runs and the result
		// is still cleared.
		this.Callback = null;
		this.Close();
	}

	//非表示にする(一瞬で消えるので注意)
	public void Hide()
	{
		if(!this.IsOpened)
		{
			return;
		}

		// Only deactivates Base; the popup stays open, registered and focused.
		this.Base.gameObject.SetActive(false);
	}

	//表示する
	public void Show()
	{
		if(!this.IsOpened)
		{
			return;
		}

		this.Base.gameObject.SetActive(true);
		
		if(Focused!=this)
		{
			Focused = this;
		}
	}

	public class Params
	{
		public string btnOkText;
		public string btnCancelText;
		public bool btnOkIsImage;
		public bool btnCancelIsImage;
		public string icon;
		public UIAtlas.Sprite iconSprite;
		public string title;
		public string message;
		public string[] messageList;
		public Texture texture;
		public string textureUriQuery;
		public bool textureMakePixelPerfect;
		public bool useBlind = false;
		public bool useBackTouchClose = false;
		public bool useBtnX = true;
		public bool overrideButtonSound = false;
		public bool backBtnIsOk = false;
		/// <summary>
		/// Defaults to hiding the scene behind the popup.
		/// </summary>
		public bool isInvisibleScene = true;
		public bool backBtnLock = false;
		public bool isFastRepaint = false;
	}
	
	public class Result
	{
		public bool isOk;
		public bool isUserAction;

		public virtual void Clear()
		{
			//変数のクリア
			this.isOk = false;
			this.isUserAction = false;
		}
	}
	
	public delegate void OnResultCallback(Popup thiz, Result btn);

	private void OnClick(GameObject go)
	{
		if(!this.IsOpened)
		{
			return;
		}

		// isOk is true only when the clicked object is the OK button's object; every other click
		// yields false with isUserAction true.
		RetBuffer.isOk = null!=go ? ( (go==this.BtnOkBase.gameObject || go==this.BtnOkLabel) ? true : false ) : false;
		RetBuffer.isUserAction = true;
		
		// With the OK button, the sound depends on whether a Cancel button is visible. Cancel and
		// X each have their own sound, and other objects play none.
		if(!ParamBuffer.overrideButtonSound)
		{
			if(RetBuffer.isOk)
			{
				if(this.BtnCancelVisible)
				{
					SoundFx.Play(@"decide.ogg.v");
				}
				else
				{
					SoundFx.Play(@"select.ogg.v");
				}
			}
			else if(go==this.BtnCancelBase.gameObject || go==this.BtnCancelLabel)
			{
				SoundFx.Play(@"cancel.ogg.v");
			}
			else if(go==this.BtnXBase.gameObject)
			{
				SoundFx.Play(@"close.ogg.v");
			}
		}
		
		// A subclass returning false keeps the popup open. RetBuffer still holds the values set
		// above.
		if(this.OnClickOverride(go))
		{
			this.Close();
		}
	}

	/// <summary>
	/// Does nothing when backBtnLock is set. With backBtnIsOk it closes through Ok with isOk true.
	/// Otherwise it closes with the buffer as it stands, normally cleared and so false.
	/// </summary>
	public virtual void OnBack()
	{
		if(ParamBuffer.backBtnLock)
		{
			return;
		}

		if(ParamBuffer.backBtnIsOk)
		{
			this.Ok();
		}
		else
		{
			this.Close();
		}
	}

	private void BackTouch( GameObject go )
	{
		if(!this.IsOpened)
		{
			return;
		}

		if(ParamBuffer.useBackTouchClose)
		{
			this.Close();
		}
	}

	/// <summary>
	/// Override to return a Result subclass. Awake calls it twice, once for each swap buffer.
	/// </summary>
	protected virtual Result AllocResultType()
	{
		return new Result();
	}

	protected virtual void OnAwake()
	{
	}

	protected virtual void OnStart()
	{
	}

	protected virtual void OnBuild()
	{
		//継承先の初期化
	}

	protected virtual void OnClose()
	{
		//継承先の終了時の処理
	}

	/// <summary>
	/// Returning false stops OnClick from closing, for example to keep the popup open after OK is
	/// pressed.
	/// </summary>
	protected virtual bool OnClickOverride(GameObject go)
	{
		//標準のボタン処理を行うか
		//たとえばOKが押されても即座にCloseしたくない場合に使う
		return true;
	}

	/// <summary>
	/// Returns the cached instance when present. Otherwise it loads STR_BASE plus the name, so
	/// "Confirm" becomes "Prefabs/Popup/Confirm". Every failure returns null without caching, so
	/// the next call tries again.
	/// </summary>
	public static Popup Get(string name)
	{
		Popup popup = null;
		if(Map.TryGetValue(name, out popup))
		{
			return popup;
		}

        SBPathMaker.Length = STR_BASE.Length;
        SBPathMaker.Append(name);
		
		string path = SBPathMaker.ToString();
		
		GameObject prefab = Resources.Load<GameObject>(path);
		if(null==prefab)
		{
			return null;
		}
		
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		if(null==go)
		{
			prefab.Destroy();
			return null;
		}
		
		popup = go.GetComponent<Popup>();
		if(null==popup)
		{
			go.Destroy();
			prefab.Destroy();
			return null;
		}
		
		popup.savePrefab = prefab;
		popup.saveName = name;
		
		// The popup is stored under the name asked for, so the lookup above finds it next time.
		Map.Add(name, popup);
		
		// The popup is centred on x and y under the popup layer and keeps the prefab's z. It
		// starts hidden until Build shows it.
		Vector3 localPos = popup.transform.localPosition;
		localPos.x = 0.0f;
		localPos.y = 0.0f;
		popup.transform.parent = GamePanels.Instance.Popups;
		localPos.z = popup.savePrefab.transform.localPosition.z;
		popup.transform.localPosition = localPos;
		popup.transform.localScale = Vector3.one;
		popup.transform.HideTransform();

		IsGarbagePopupResources = true;
		
		return popup;
	}

	public static Popup Open(string name, Popup.Params param, Popup.OnResultCallback callback)
	{
		Popup popup = Popup.Get(name);
		
		if(null!=popup)
		{
			popup.Open(param, callback);
			return popup;
		}
		
		return null;
	}

	/// <summary>
	/// Get instantiates the popup when the name is not cached. Close then returns at once because
	/// the popup is not open, yet this method still returns true.
	/// </summary>
	public static bool Close(string name)
	{
		Popup popup = Popup.Get(name);
		
		if(null!=popup)
		{
			popup.Close();
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Like Close(name), this returns true whenever Get yields a popup, even if it was not open.
	/// </summary>
	public static bool Ok(string name)
	{
		Popup popup = Popup.Get(name);
		
		if(null!=popup)
		{
			popup.Ok();
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Returns true whenever Get yields a popup, even if it was not open; the popup's callback is
	/// skipped.
	/// </summary>
	public static bool Abort(string name)
	{
		Popup popup = Popup.Get(name);
		
		if(null!=popup)
		{
			popup.Abort();
			return true;
		}
		
		return false;
	}
}
