// Stand-in for the project's NGUI add-on UIDraggableCircularPanel: a recycling list. A fixed set of
// item controls (the panel's children) shows a window of a longer list of rows; the panel names
// each control after its row (row + ItemOffsetCount) and asks its owner to fill control
// controlOriginalArrayIndex with row offsetIndex. The index logic is real; scrolling moves by whole
// rows, and an animated move takes a few frames. Nothing is dragged or drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class UIDraggableCircularPanel : MonoBehaviour
{
	public class OnEventUpdateDataParam
	{
		public int offsetIndex;
		public int controlOriginalArrayIndex;
	}

	public class OnEventUpdateNextIndexParam
	{
		public int nextIndex;
	}

	public class Item
	{
		public GameObject go;
	}

	public delegate void OnEventUpdateDataCallback(OnEventUpdateDataParam e);
	public delegate void OnEventUpdateNextIndexCallback(OnEventUpdateNextIndexParam e);

	public const int MoveFrames = 6;

	public OnEventUpdateDataCallback OnEventUpdateData { get; set; }
	public OnEventUpdateNextIndexCallback OnEventUpdateNextIndex { get; set; }

	public int ItemOffsetCount = 10000;

	private List<Item> mItems;
	private int mCount;
	private float mScroll;
	private float mTargetScroll;
	private int mMoveFramesLeft;

	public UIPanel Panel
	{
		get
		{
			UIPanel panel = GetComponent<UIPanel>();
			return panel != null ? panel : gameObject.AddComponent<UIPanel>();
		}
	}

	public IList<Item> Items
	{
		get
		{
			if (mItems == null) CollectItems();
			return mItems;
		}
	}

	public bool IsMoving { get { return mMoveFramesLeft > 0; } }
	public bool IsPressed { get; private set; }

	public int CurrentFirstIndex { get { return Wrap((int)Math.Floor(mScroll)); } }
	public int NextFirstIndex { get { return Wrap((int)Math.Floor(mTargetScroll)); } }

	public void SetItemCount(int count)
	{
		SetItemCount(count, 0f, false);
	}

	public void SetItemCount(int count, float scroll)
	{
		SetItemCount(count, scroll, false);
	}

	/// <summary>Sets the number of rows and the scroll position (in rows), and fills every control.</summary>
	public void SetItemCount(int count, float scroll, bool resetScroll)
	{
		mCount = Math.Max(0, count);
		mScroll = mTargetScroll = CalcScrollBoundsDefault(scroll);
		mMoveFramesLeft = 0;
		RaiseNextIndex();
		Refresh();
	}

	/// <summary>Moves the first row to index, wrapping around the list (the group wheel turns round).</summary>
	public void SetFirstIndex(int index, bool animate)
	{
		int first = Wrap(index);
		if (animate)
		{
			SetAnimateScroll(first);
		}
		else
		{
			SetScroll(first, true);
		}
	}

	public float CalcCenterScrollPos(int index)
	{
		return index - (Items.Count - 1) * 0.5f;
	}

	public float CalcScrollBoundsDefault(float pos)
	{
		float max = Math.Max(0, mCount - Items.Count);
		return Mathf.Clamp(pos, 0f, max);
	}

	public void SetAnimateScroll(float pos)
	{
		mTargetScroll = pos;
		mMoveFramesLeft = MoveFrames;
		RaiseNextIndex();
	}

	public void SetScroll(float pos, bool refresh)
	{
		mScroll = mTargetScroll = pos;
		mMoveFramesLeft = 0;
		RaiseNextIndex();
		if (refresh) Refresh();
	}

	void Update()
	{
		if (mMoveFramesLeft <= 0) return;
		mMoveFramesLeft--;
		mScroll = mMoveFramesLeft == 0 ? mTargetScroll : mScroll + (mTargetScroll - mScroll) / (mMoveFramesLeft + 1);
		Refresh();
	}

	/// <summary>Names every control after its row and fills it from the rows now in view; a control past the last row is hidden.</summary>
	public void Refresh()
	{
		int first = (int)Math.Floor(mScroll);
		for (int i = 0; i < Items.Count; ++i)
		{
			GameObject go = Items[i].go;
			int row = first + i;
			bool visible = row >= 0 && row < mCount;
			go.name = (row + ItemOffsetCount).ToString();
			go.SetActive(visible);
			if (!visible) continue;
			if (OnEventUpdateData != null)
			{
				OnEventUpdateDataParam e = new OnEventUpdateDataParam();
				e.offsetIndex = row;
				e.controlOriginalArrayIndex = i;
				OnEventUpdateData(e);
			}
		}
	}

	private int Wrap(int index)
	{
		if (mCount <= 0) return 0;
		return ((index % mCount) + mCount) % mCount;
	}

	private void RaiseNextIndex()
	{
		if (OnEventUpdateNextIndex == null) return;
		OnEventUpdateNextIndexParam e = new OnEventUpdateNextIndexParam();
		e.nextIndex = NextFirstIndex;
		OnEventUpdateNextIndex(e);
	}

	/// <summary>
	/// In the scenes the item controls are children of the panel. The engine stand-in builds every
	/// serialised field as a child of the scene root instead, so when the panel has no children it
	/// takes the controls of the array field its owner declares right after the panel's own field
	/// (each scene declares them as a pair, e.g. RankingListPanel then RankingObjectList).
	/// </summary>
	private void CollectItems()
	{
		mItems = new List<Item>();
		if (transform.childCount == 0) AdoptOwnerControls();
		for (int i = 0; i < transform.childCount; ++i)
		{
			Item item = new Item();
			item.go = transform.GetChild(i).gameObject;
			mItems.Add(item);
		}
	}

	private void AdoptOwnerControls()
	{
		for (Transform t = transform.parent; t != null; t = t.parent)
		{
			foreach (Component owner in t.gameObject.components)
			{
				FieldInfo[] fields = owner.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				for (int i = 0; i + 1 < fields.Length; ++i)
				{
					if (!ReferenceEquals(fields[i].GetValue(owner), this)) continue;
					Array controls = fields[i + 1].GetValue(owner) as Array;
					if (controls == null) return;
					foreach (object control in controls)
					{
						Component c = control as Component;
						if (c != null) c.transform.parent = transform;
					}
					return;
				}
			}
		}
	}
}
