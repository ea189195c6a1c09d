/*
 * Builds a popup that moves its message to the given height, instantiates the item prefab under
 * ItemBase at ItemPosition, renames and activates it, and passes it to an optional callback;
 * closing destroys that copy.
 */
using UnityEngine;

public class BuyPopup : Popup
{
	public UICache ItemBase;
	public Vector3 ItemPosition;

	public class Params : Popup.Params
	{
		public int messageHeight;
		public GameObject itemType;
		public string itemName;
		public OnCreateItemCallback CreateItemCallback;
	}

	public delegate void OnCreateItemCallback (GameObject go);

	public GameObject Item { get; private set; }

	protected override void OnBuild ()
	{
		base.OnBuild ();

		var prms = (Params)ParamBuffer;

		var p = MessageBase.transform.localPosition;
		p.y = prms.messageHeight;
		MessageBase.transform.localPosition = p;

		Item = Instantiate (prms.itemType) as GameObject;
		Item.name = prms.itemName;

		// The parent is set first so the scale and position that follow are local to ItemBase.
		Item.transform.parent = ItemBase.transform;
		Item.transform.localScale = Vector3.one;
		Item.transform.localPosition = ItemPosition;

		Item.SetActive (true);

		if (null != prms.CreateItemCallback) {
			prms.CreateItemCallback (Item);
		}
	}

	protected override void OnClose ()
	{
		base.OnClose ();

		Destroy (Item);
	}
}
