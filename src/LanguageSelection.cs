using UnityEngine;

/// <summary>
/// This script does one simple thing: it changes the UIPopupList's items to be the list of loaded Localization languages.
/// The list can then be used by Javascript code to select the language you want:
///
/// function OnSelectLanguage (lang:String) { Localization.instance.currentLanguage = lang; }
/// </summary>

[AddComponentMenu("NGUI/Interaction/Language Selection")]
[RequireComponent(typeof(UIPopupList))]
public class LanguageSelection : MonoBehaviour
{
	UIPopupList mList;

	/// <summary>
	/// Localization list is filled in the Start function, so it's a good idea to perform all your
	/// localization initialization in Awake, just in case it references popup lists.
	/// </summary>

	void Start ()
	{
		// RequireComponent guarantees that a UIPopupList is present on this object.
		mList = GetComponent<UIPopupList>();
		UpdateList();

		// Selections are routed by name to OnLanguageSelection on this object.
		mList.eventReceiver = gameObject;
		mList.functionName = "OnLanguageSelection";
	}

	/// <summary>
	/// Update the list of languages.
	/// </summary>

	void UpdateList ()
	{
		// If Localization or its language list is missing, the popup keeps its existing items.
		if (Localization.instance != null && Localization.instance.languages != null)
		{
			mList.items.Clear();

			for (int i = 0, imax = Localization.instance.languages.Length; i < imax; ++i)
			{
				TextAsset ta = Localization.instance.languages[i];
				// Null language entries are skipped. Each item is the TextAsset name, which is
				// also the value later passed to currentLanguage.
				if (ta != null) mList.items.Add(ta.name);
			}

			// Set the popup list's current selection
			mList.selection = Localization.instance.currentLanguage;
		}
	}

	/// <summary>
	/// Callback triggered when the selection changes.
	/// </summary>

	void OnLanguageSelection (string language) { if (Localization.instance != null) Localization.instance.currentLanguage = language; }
}
