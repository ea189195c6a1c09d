// Stand-in for the NGUI interface library's controls (UIButton, UIButtonMessage, UIButtonColor,
// UIButtonScale, UIInput, UICheckbox, UIPopupList, Localization). UIButtonMessage sends its
// message on click; the members NGUI lacks (onClick, onUpdateLabel, onUpdateText, FLAG ...) are
// the project's patches, written from their callers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public bool isEnabled = true;
}

public class UIButtonColor : MonoBehaviour
{
}

public class UIButtonScale : MonoBehaviour
{
}

public class UIButtonMessage : MonoBehaviour
{
	public delegate void OnClickCallback(GameObject go);

	public GameObject target;
	public string functionName = "";
	public OnClickCallback onClick;

	/// <summary>A tap: sends functionName to target (or this object) unless the button is disabled.</summary>
	public void OnClick()
	{
		UIButton button = GetComponent<UIButton>();
		if(button != null && !button.isEnabled) return;
		if(onClick != null) onClick(gameObject);
		if(!string.IsNullOrEmpty(functionName))
		{
			(target != null ? target : gameObject).SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}
}

public class UIInput : MonoBehaviour
{
	public delegate void OnSubmit(string text);
	public delegate void OnUpdateLabel(UILabel label);

	public UILabel label;
	public int maxChars = 0;
	public OnSubmit onSubmit;
	public OnUpdateLabel onUpdateLabel;
	public Action<string> onUpdateText;

	[SerializeField] private string mText = "";
	private string mDefaultText = "";

	/// <summary>Typing sets the text: the label shows it and the update callbacks run.</summary>
	public string text
	{
		get { return mText; }
		set
		{
			mText = value ?? "";
			if(maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
			if(label != null) label.text = mText.Length == 0 ? mDefaultText : mText;
			if(onUpdateText != null) onUpdateText(mText);
			if(onUpdateLabel != null && label != null) onUpdateLabel(label);
		}
	}

	/// <summary>Shows defaultText as the hint of an empty field.</summary>
	public void ForceSetDefaultTextAndClear(string defaultText)
	{
		mDefaultText = defaultText ?? "";
		text = "";
	}

	/// <summary>The return key.</summary>
	public void Submit()
	{
		if(onSubmit != null) onSubmit(mText);
	}
}

public class UICheckbox : MonoBehaviour
{
	[Flags]
	public enum FLAG
	{
		IS_CHECK = 1,
		IS_INITIALIZE = 2,
	}

	public GameObject eventReceiver;
	public string functionName = "";
	public Transform radioButtonRoot;

	[SerializeField] private bool mChecked = false;

	/// <summary>Setting it tells eventReceiver through functionName; a radio group unchecks the others.</summary>
	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if(mChecked == value) return;
			mChecked = value;
			if(value && radioButtonRoot != null)
			{
				foreach(UICheckbox other in radioButtonRoot.GetComponentsInChildren<UICheckbox>(true))
				{
					if(other != this) other.isChecked = false;
				}
			}
			if(eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, value ? FLAG.IS_CHECK : (FLAG)0, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void OnClick()
	{
		isChecked = radioButtonRoot != null || !mChecked;
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public GameObject eventReceiver;
	public string functionName = "OnSelectionChange";

	[SerializeField] private string mSelection = "";

	/// <summary>Choosing an entry tells eventReceiver through functionName.</summary>
	public string selection
	{
		get { return mSelection; }
		set
		{
			if(mSelection == value) return;
			mSelection = value;
			if(eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				eventReceiver.SendMessage(functionName, value, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}

public class Localization : MonoBehaviour
{
	public static Localization instance { get; private set; }

	public TextAsset[] languages;
	public string currentLanguage { get; set; }

	private void Awake()
	{
		instance = this;
	}
}
