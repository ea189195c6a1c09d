/*
 * Builds a selection popup from the Params object held in ParamBuffer. Items come from one of two
 * sources: clones of a template object laid out on a grid or at fixed positions, or existing
 * children of ItemBase sorted by name. When no fixed layout is used, the buttons and background
 * are moved or stretched by the number of extra rows. SelectedIndex keeps the current choice and
 * fires the deselect and select callbacks. OnSelect maps a clicked object back to its index.
 * OnClose destroys the clones and clears all state, so OnBuild must run before anything reads the
 * selection.
 */
using UnityEngine;
using System;

public class SelectPopup : Popup
{
  public UICache ItemBase;
  public UICache ItemRestore;
  public GameObject ItemType;
  public Vector2 ItemStartPos;
  public float ButtonStartY;
  /// <summary>
  /// A custom layout is used only if its Positions count equals the item count exactly, and the
  /// first such layout wins.
  /// </summary>
  public Layout[] CustomLayouts;

  [Serializable]
  public class Layout
  {
    public Vector3[] Positions;
  }

  /// <summary>
  /// A value of zero or less never wraps, so every item goes on one row.
  /// </summary>
  public int ItemColumnCount;
  public Vector2 ItemSize;

  /// <summary>
  /// A value of -1 means nothing is selected.
  /// </summary>
  private int SelectedIndex_ = -1;
  public string[] Items { get; private set; }
  public GameObject[] ItemObjs { get; private set; }

  protected override void OnBuild()
  {
    Params contents = (Params)ParamBuffer;

    // These track the grid cell. lineIdx later decides how far the buttons and background are
    // shifted.
    int columIdx = 0;
    int lineIdx = 0;
    // This cursor moves one cell per item, starting from ItemStartPos.
    Vector3 itemStartPos = ItemStartPos;

    Items = contents.items;
    ItemObjs = new GameObject[Items.Length];

    Layout layout = null;
    if (null != ItemType)
    {
      // The template is hidden so it never shows as an item itself. Each clone is activated on its
      // own further down.
      ItemType.SetActive(false);

      if (CustomLayouts != null)
      {
	for (int ix = 0; ix < CustomLayouts.Length; ++ix)
	{
	  Layout item = CustomLayouts[ix];
	  if (item != null && item.Positions != null)
	  {
	    if (item.Positions.Length == contents.items.Length)
	    {
	      layout = item;
	      break;
	    }
	  }
	}
      }

      for (int ix = 0; ix < contents.items.Length; ++ix)
      {
	// The first item stays at ItemStartPos, and each later item moves one column right. For
	// example, with ItemColumnCount 3, item 3 makes columIdx reach 3, so x resets, y drops by
	// ItemSize.y and lineIdx becomes 1. Five items therefore end with lineIdx 1.
	if (0 < ix)
	{
	  ++columIdx;
	  if (0 < ItemColumnCount && ItemColumnCount <= columIdx)
	  {
	    itemStartPos.x = ItemStartPos.x;
	    itemStartPos.y -= ItemSize.y;
	    columIdx = 0;
	    ++lineIdx;
	  }
	  else
	  {
	    itemStartPos.x += ItemSize.x;
	  }
	}
  
	ItemObjs[ix] = (GameObject)GameObject.Instantiate(ItemType);
	ItemObjs[ix].gameObject.name = Items[ix];
	// The parent is set before scale and position, so both are taken relative to ItemBase.
	ItemObjs[ix].transform.parent = ItemBase.transform;
	ItemObjs[ix].transform.localScale = Vector3.one;
	// A matched custom layout overrides the grid cursor, even though the cursor still advances.
	if (layout != null)
	{
	  ItemObjs[ix].transform.localPosition = layout.Positions[ix];
	}
	else
	{
	  ItemObjs[ix].transform.localPosition = itemStartPos;
	}
        ItemObjs[ix].SetActive(true);
	      
	// The creator callback gets the popup, the index and the clone after it is placed and
	// activated.
	if (contents.createItemCallback != null)
	{
	  contents.createItemCallback(this, ix, ItemObjs[ix]);
	}
      }
    }
    else
    {
      // With no template, the existing children of ItemBase become the items, sorted with
      // string.CompareTo on their names. The ix-th child in that order pairs with Items[ix].
      // lineIdx stays 0 on this path.
      if (ItemBase.transform)
      {
        var islChildTfms = new System.Collections.Generic.List<Transform>(Items.Length);
        for (int ix = 0; ix < ItemBase.transform.childCount; ++ix)
        {
          var child = ItemBase.transform.GetChild(ix);
          islChildTfms.Add(child);
        }

        var childTfms = islChildTfms.ToArray();
        Array.Sort(childTfms, (l, r) => {
          return l.name.CompareTo(r.name);
        });

        for (int ix = 0; ix < islChildTfms.Count; ++ix)
        {
          ItemObjs[ix] = childTfms[ix].gameObject;
          if (contents.createItemCallback != null)
          {
            contents.createItemCallback(this, ix, ItemObjs[ix]);
          }
        }
      }
    }

    // Each extra row moves both buttons down by ItemSize.y and grows the background's y scale by
    // the same amount. For example, lineIdx 2 and ItemSize.y 40 put the buttons at ButtonStartY -
    // 80 and the background at BgDefaultHeight + 80.
    if (layout == null)
    {
      if (BtnOkVisible)
      {
	Vector3 btnPos = BtnOkBase.transform.localPosition;
	btnPos.y = ButtonStartY - (lineIdx * ItemSize.y);
	BtnOkBase.transform.localPosition = btnPos;
      }
      if (BtnCancelVisible)
      {
	Vector3 btnPos = BtnCancelBase.transform.localPosition;
	btnPos.y = ButtonStartY - (lineIdx * ItemSize.y);
	BtnCancelBase.transform.localPosition = btnPos;
      }
      if (Bg.gameObject)
      {
	Vector3 bgScale = Bg.transform.localScale;
	bgScale.y = BgDefaultHeight + (lineIdx * ItemSize.y);
	Bg.transform.localScale = bgScale;
      }
    }

    // The callbacks are assigned before SelectedIndex is set, so the initial selection already
    // reaches them.
    SelectCallback = contents.selectCallback;
    DeselectCallback = contents.deselectCallback;
    if (contents.useRestore)
    {
      RestoreCallback = contents.restoreCallback;
      if (ItemRestore.gameObject)
      {
	ItemRestore.gameObject.SetActive(true);
	if (contents.restoreCreateCallback != null)
	{
	  contents.restoreCreateCallback(this, ItemRestore.gameObject);
	}
      }
    }
    else
    {
      if (ItemRestore.gameObject)
      {
        ItemRestore.gameObject.SetActive(false);
      }
    }
    // Resetting to -1 first stops the setter from returning early on a stale equal value. It also
    // stops a deselect callback from firing for the previous build.
    SelectedIndex_ = -1;
    SelectedIndex = contents.selectedIdx;

    base.OnBuild();
  }

  protected override void OnClose()
  {
    base.OnClose();

    if (ItemObjs != null)
    {
      for (int ix = 0; ix < ItemObjs.Length; ++ix)
      {
	// Objects are destroyed only when a template was used, so children taken from ItemBase are
	// left in place.
	if (ItemObjs[ix] && null != ItemType)
	{
	  GameObject.Destroy(ItemObjs[ix]);
	}
      }
      ItemObjs = null;
    }
    Items = null;
    SelectCallback = null;
    DeselectCallback = null;
    RestoreCallback = null;
    SelectedIndex_ = -1;
  }

  public int SelectedIndex
  {
    set
    {
      // Setting the same value does nothing. Otherwise the old item is deselected and the new
      // value is clamped: negatives become -1 and anything past the end becomes the last index (4
      // items and a value of 9 give 3). The select callback fires even for -1, with a null object.
      if (value == SelectedIndex_) { return; }
      if (SelectedIndex_ != -1)
      {
	if (DeselectCallback != null) { DeselectCallback(this, SelectedIndex_, ItemObjs[SelectedIndex_]); }
      }
      SelectedIndex_ = 0 > value ? -1 : (value >= Items.Length ? Items.Length - 1 : value);
      if (SelectCallback != null) { SelectCallback(this, SelectedIndex_, SelectedIndex_ != -1 ? ItemObjs[SelectedIndex_] : null); }
    }
    get { return SelectedIndex_; }
  }
  public string SelectedItem
  {
    get 
    {
      return -1 != SelectedIndex ? Items[SelectedIndex] : null;
    }
  }
  public GameObject SelectedItemObject
  {
    get 
    {
      return -1 != SelectedIndex ? ItemObjs[SelectedIndex] : null;
    }
  }

  /// <summary>
  /// Objects are matched by reference. A click on an object that is not an item clears the
  /// selection without playing a sound.
  /// </summary>
  private void OnSelect(GameObject go)
  {
    for (int ix = 0; ix < ItemObjs.Length; ++ix)
    {
      if (ItemObjs[ix] == go)
      {
	if (!ParamBuffer.overrideButtonSound) { SoundFx.Play("select.ogg.v"); }
	SelectedIndex = ix;
	return;
      }
    }
    SelectedIndex = -1;
  }
  private void OnRestore(GameObject go)
  {
    if (!ParamBuffer.overrideButtonSound) { SoundFx.Play("select.ogg.v"); }
    if (RestoreCallback != null) { RestoreCallback(this, go); }
  }

  public delegate void OnCreateItemCallback(SelectPopup thiz, int idx, GameObject go);
  public delegate void OnSelectCallback(SelectPopup thiz, int idx, GameObject go);
  public delegate void OnDeselectCallback(SelectPopup thiz, int idx, GameObject go);
  public delegate void OnRestoreCreateCallback(SelectPopup thiz, GameObject go);
  public delegate void OnRestoreCallback(SelectPopup thiz, GameObject go);
  public OnSelectCallback SelectCallback { get; private set; }
  public OnDeselectCallback DeselectCallback { get; private set; }
  public OnRestoreCallback RestoreCallback { get; private set; }
  
  /// <summary>
  /// These are the inputs OnBuild reads. selectedIdx passes through the clamping in SelectedIndex.
  /// </summary>
  public class Params : Popup.Params
  {
    public string[] items;
    public int selectedIdx;
    public OnCreateItemCallback createItemCallback;
    public OnSelectCallback selectCallback;
    public OnDeselectCallback deselectCallback;
    public bool useRestore;
    public OnRestoreCreateCallback restoreCreateCallback;
    public OnRestoreCallback restoreCallback;
  }
}
