/*
 * Wraps a UI button with a label, a disabled overlay and optional scale and color effects, and
 * exposes them as properties. Click routing (target, method name and callback) is forwarded
 * straight to BtnMessage. Subclasses add setup by overriding OnStart, which runs after the enabled
 * state has been synced.
 */
using UnityEngine;

public class CommonButton:MonoBehaviour
{
	public UIButton Btn;

	public UITexture Box;

	public UITexture Effect;

	public UITexture Disabled;

	public UILabel Label;

	public UIButtonMessage BtnMessage;

	public UIButtonScale BtnScale;

	public UIButtonColor BtnEffectColor;

	public UIButtonColor BtnTextColor;

	private void Start ()
	{
		// Assigning the button's own state back through the setter makes the Disabled overlay
		// match it from the start.
		this.IsEnable = this.Btn.isEnabled;
		this.OnStart ();
	}

	protected virtual void OnStart ()
	{
	}

	public string Text {
		get {
			// A missing Label reads as an empty string and ignores writes.
			return ((!(null != this.Label)) ? string.Empty : this.Label.text);
		}
		set {
			if (null != this.Label) {
				this.Label.text = value;
			}
		}
	}

	public GameObject EventReceiver {
		get {
			return this.BtnMessage.target;
		}
		set {
			this.BtnMessage.target = value;
		}
	}

	public string EventFunctionName {
		get {
			return this.BtnMessage.functionName;
		}
		set {
			this.BtnMessage.functionName = value;
		}
	}

	public UIButtonMessage.OnClickCallback CustomCallback {
		get {
			return this.BtnMessage.onClick;
		}
		set {
			this.BtnMessage.onClick = value;
		}
	}

	public bool IsEnable {
		get {
			return this.Btn.isEnabled;
		}
		set {
			this.Btn.isEnabled = value;
			// The overlay is the inverse of the enabled state: it is shown only while the button
			// is disabled.
			this.Disabled.gameObject.SetActive (!value);
		}
	}

	/// <summary>
	/// These toggles switch the whole effect object on or off, not just its component.
	/// </summary>
	public bool IsEnableBtnScale {
		get {
			return this.BtnScale.gameObject.activeSelf;
		}
		set {
			this.BtnScale.gameObject.SetActive (value);
		}
	}

	public bool IsEnableBtnEffectColor {
		get {
			return this.BtnEffectColor.gameObject.activeSelf;
		}
		set {
			this.BtnEffectColor.gameObject.SetActive (value);
		}
	}

	public bool IsEnableBtnTextColor {
		get {
			return this.BtnTextColor.gameObject.activeSelf;
		}
		set {
			this.BtnTextColor.gameObject.SetActive (value);
		}
	}
}
