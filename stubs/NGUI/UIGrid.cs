// Stand-in for NGUI's UIGrid: lays its children out in cells of a fixed size, in rows (Horizontal) or
// columns (Vertical), maxPerLine to a line (0: one line). Reposition orders the active children (by
// onCustomSort when the program gives one, else as sorting says; None keeps the hierarchy order), puts
// them in that order in the hierarchy too, places them and runs onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public Sorting sorting = Sorting.None;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;

	public OnReposition onReposition;
	public System.Comparison<Transform> onCustomSort;

	bool mReposition = false;
	bool mStarted = false;

	// Asks for a Reposition at the next Update.
	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	// The children that are laid out, in the order they are laid out in.
	public List<Transform> GetChildList()
	{
		System.Comparison<Transform> comparison = null;
		if (onCustomSort != null) comparison = onCustomSort;
		else if (sorting == Sorting.Alphabetic) comparison = (a, b) => string.Compare(a.name, b.name);
		else if (sorting == Sorting.Horizontal) comparison = (a, b) => a.localPosition.x.CompareTo(b.localPosition.x);
		else if (sorting == Sorting.Vertical) comparison = (a, b) => b.localPosition.y.CompareTo(a.localPosition.y);

		return NGUITools.ChildList(transform, hideInactive, comparison);
	}

	// The place of a child in the layout order.
	public int GetIndex(Transform trans)
	{
		return GetChildList().IndexOf(trans);
	}

	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		Reposition();
	}

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();

		NGUITools.SetSiblingOrder(list);

		int x = 0;
		int y = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;
			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (onReposition != null) onReposition();
	}

	protected virtual void Start()
	{
		mStarted = true;
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition && mStarted) Reposition();
	}
}
