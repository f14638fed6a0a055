// Stand-in for NGUI's UITable: lays its children out in a table whose rows and columns take the size of
// the widgets in them, `columns` to a row (0: one column), rows going down (or up). Reposition orders
// the active children (by name when sorting is Alphabetic, by onCustomSort when the program gives one,
// else in hierarchy order), puts them in that order in the hierarchy too, places them and runs
// onReposition.
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public int columns = 0;
	public Direction direction = Direction.Down;
	public Sorting sorting = Sorting.None;
	public bool hideInactive = true;
	public Vector2 padding = Vector2.zero;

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

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> children = GetChildList();
		NGUITools.SetSiblingOrder(children);

		int cols = columns > 0 ? columns : 1;
		int rows = (children.Count + cols - 1) / cols;
		Bounds[] bounds = new Bounds[children.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];

		for (int i = 0; i < children.Count; ++i)
		{
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(children[i], children[i], !hideInactive);
			bounds[i] = b;
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], b.size.x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], b.size.y);
		}

		// Each child's bounds start at the left and top (bottom when going up) of its cell.
		float y = 0f;
		for (int r = 0; r < rows; ++r)
		{
			float x = 0f;
			for (int c = 0; c < cols; ++c)
			{
				int i = r * cols + c;
				if (i >= children.Count) break;
				Transform t = children[i];
				Bounds b = bounds[i];
				Vector3 pos = t.localPosition;
				pos.x = x + padding.x - b.min.x;
				pos.y = (direction == Direction.Down) ? -(y + padding.y) - b.max.y : (y + padding.y) - b.min.y;
				t.localPosition = pos;
				x += colWidth[c] + padding.x * 2f;
			}
			y += rowHeight[r] + padding.y * 2f;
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
