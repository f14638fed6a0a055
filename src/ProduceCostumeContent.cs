using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 衣装生産画面　衣装リストDragDropアイテム
/// </summary>
public class ProduceCostumeContent : UIDragDropItem 
{
	/// <summary>
	/// Drag開始時Call
	/// </summary>
	private System.Action callbackDragDropStart;
	/// <summary>
	/// Drag終了時call
	/// </summary>
	private System.Action<GameObject> callbackDragDropRelease;
	/// <summary>
	/// 開始Drag座標
	/// </summary>
	protected Vector3 startLocalPos;

	/// <summary>
	/// Drag開始時Callプロパティ
	/// </summary>
	public System.Action CallbackDragDropStart
	{
		get { return callbackDragDropStart; }
		set { callbackDragDropStart = value; }
	}

	/// <summary>
	/// Drag終了時Callプロパティ
	/// </summary>
	public System.Action<GameObject> CallbackDragDropRelease
	{
		get { return callbackDragDropRelease; }
		set { callbackDragDropRelease = value; }
	}

    /// <summary>
    /// Drag開始時の処理
    /// </summary>
    protected override void OnDragDropStart()
    {
		// The item is added to the shared dragged list at most once.
		if (!UIDragDropItem.draggedItems.Contains(this)) UIDragDropItem.draggedItems.Add(this);
		if (mButton != null) {
			{
				// Disable the button
				mButton.isEnabled = false;
			}
		}
		else if (mCollider != null)
		{
			// Disable the collider
			mCollider.enabled = false;
		}
		// Remember the parent and root and parent our object to the drag parent
		mParent = mTrans.parent;
		mRoot = NGUITools.FindInParents<UIRoot>(mParent);
		// The item is moved under the drag root and its z is set to 0.
		if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
		Vector3 lp = mTrans.localPosition;
		lp.z = 0f;
		mTrans.localPosition = lp;
		// List が共通化されている為、UIGridのReposで適切なItem一覧が取れない。
		NGUITools.MarkParentAsChanged(gameObject);
		
		// Recorded after reparenting, so it is a position in drag-root space, and it is restored
		// on release.
		startLocalPos = mTrans.localPosition;
		
		// The start callback is optional.
		if (callbackDragDropStart != null) 
		{
			CallbackDragDropStart();
		}

	}

    /// <summary>
    /// Drag終了し、評価を確定した際の処理
    /// </summary>
    protected override void OnDragDropRelease(GameObject surface)
    {
		// DragDropReleaseでConfirm付きの確定処理を行っている場合Dragアイテムが残るケースが生じた為、強制的にローカル座標を初期位置にする
		transform.localPosition = startLocalPos;
		
		base.OnDragDropRelease(surface);
		if (callbackDragDropRelease != null) 
		{
			CallbackDragDropRelease(surface);
		}
   }
}
