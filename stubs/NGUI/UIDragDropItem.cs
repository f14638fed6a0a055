// Stand-in for NGUI's UIDragDropItem: an item that can be dragged out of its place. The NGUI drag events
// on its object (OnPress, OnDragStart, OnDrag, OnDragEnd, as UICamera.Notify sends them) start the drag
// (moving it under UIDragDropRoot.root and switching its button or collider off), move it, and release it
// on the object under the finger (UICamera.hoveredObject) back to its own parent. Subclasses override the
// three steps.
using System.Collections.Generic;
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
	// The items being dragged.
	public static List<UIDragDropItem> draggedItems = new List<UIDragDropItem>();

	protected Transform mTrans;
	protected Transform mParent;
	protected Collider mCollider;
	protected UIButton mButton;
	protected UIRoot mRoot;
	protected bool mPressed = false;
	protected bool mDragging = false;

	protected virtual void Start()
	{
		mTrans = transform;
		mCollider = NGUITools.Existing<Collider>(gameObject);
		mButton = NGUITools.Existing<UIButton>(gameObject);
	}

	protected virtual void OnPress(bool isPressed)
	{
		mPressed = isPressed;
	}

	protected virtual void OnDragStart()
	{
		if (!enabled || !mPressed || mDragging) return;
		mDragging = true;
		OnDragDropStart();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (!mDragging) return;
		OnDragDropMove(delta);
	}

	protected virtual void OnDragEnd()
	{
		StopDragging(UICamera.hoveredObject);
	}

	// Ends a drag in progress, as a drop on surface; dialogs call it when they close while an item is
	// held. mDragging is cleared first, so a release handler that closes its dialog (which calls this
	// again) does not release the item twice.
	public void StopDragging(GameObject surface = null)
	{
		if (!mDragging) return;
		mDragging = false;
		OnDragDropRelease(surface);
	}

	// Takes the item out of its place: under the drag root, with its button or collider off so that it
	// does not catch its own drop.
	protected virtual void OnDragDropStart()
	{
		if (!draggedItems.Contains(this)) draggedItems.Add(this);

		if (mButton != null) mButton.isEnabled = false;
		else if (mCollider != null) mCollider.enabled = false;

		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;

		Vector3 pos = mTrans.localPosition;
		pos.z = 0f;
		mTrans.localPosition = pos;
		NGUITools.MarkParentAsChanged(gameObject);
	}

	protected virtual void OnDragDropMove(Vector2 delta)
	{
		mTrans.localPosition += new Vector3(delta.x, delta.y, 0f);
	}

	// Ends the drag: the item goes back to its own parent with its button or collider on again.
	protected virtual void OnDragDropRelease(GameObject surface)
	{
		mDragging = false;
		mPressed = false;

		if (mButton != null) mButton.isEnabled = true;
		else if (mCollider != null) mCollider.enabled = true;

		if (mParent != null) mTrans.parent = mParent;
		NGUITools.MarkParentAsChanged(gameObject);
		draggedItems.Remove(this);
	}
}
