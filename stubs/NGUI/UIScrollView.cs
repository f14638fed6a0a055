// Stand-in for NGUI's UIScrollView: moves the content of a clipped panel. The scroll view sits on the
// panel's object; scrolling moves that object one way and the panel's clip offset the other, so the clip
// region stays in place over the content. Nothing is dragged here; the program's calls move it.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
	}

	public Movement movement = Movement.Horizontal;
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;
	public UIProgressBar horizontalScrollBar;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected Bounds mBounds;
	protected bool mCalculatedBounds = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	bool canMoveHorizontally { get { return movement == Movement.Horizontal || movement == Movement.Unrestricted; } }
	bool canMoveVertically { get { return movement == Movement.Vertical || movement == Movement.Unrestricted; } }

	// The bounds of the content, in the scroll view's space.
	public virtual Bounds bounds
	{
		get
		{
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(cachedTransform, cachedTransform, false);
			}
			return mBounds;
		}
	}

	// Moves the content so the contentPivot corner of it lies at the same corner of the clip region.
	public void ResetPosition()
	{
		mCalculatedBounds = false;
		Vector2 pv = PivotOffset(contentPivot);
		SetDragAmount(pv.x, 1f - pv.y, false);
	}

	// Shows the part of the content at the given amounts of the scrollable range: 0 the left (top) end,
	// 1 the right (bottom) end.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		UIPanel p = panel;
		if (p == null) return;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 clip = p.drawCallClipRange;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		float centreX = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
		float centreY = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y);

		Vector3 relative = Vector3.zero;
		if (canMoveHorizontally) relative.x = clip.x - centreX;
		if (canMoveVertically) relative.y = clip.y - centreY;
		MoveRelative(relative);

		if (updateScrollbars && horizontalScrollBar != null) horizontalScrollBar.value = x;
	}

	// Moves the content by the given amount in the scroll view's space.
	public virtual void MoveRelative(Vector3 relative)
	{
		cachedTransform.localPosition += relative;
		UIPanel p = panel;
		if (p != null)
		{
			Vector2 co = p.clipOffset;
			co.x -= relative.x;
			co.y -= relative.y;
			p.clipOffset = co;
		}
	}

	// The place of a pivot within a rectangle: 0 left (bottom), 1 right (top).
	static Vector2 PivotOffset(UIWidget.Pivot pv)
	{
		Vector2 v = Vector2.zero;
		if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
		else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
		if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
		else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
		return v;
	}
}
