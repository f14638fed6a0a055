/*
 * Draggable tool icon that reports its drag events to the owning dialog through public delegates.
 * When a drag-drop starts, the icon remembers its local position and shows the recognizer object.
 * Finger-gesture drags then move the icon under the finger and report each object it covers. A
 * release anywhere other than the dialog's main panel fires OnRelease. A release back on that
 * panel snaps the icon home and hides the recognizer. Initialize must supply the panel before any
 * release is handled.
 */
using UnityEngine;

public class CollectContent : UIDragDropItem {

	protected Vector3 startLocalPos;

	public System.Action OnFieldDrop;
	public System.Action OnRelease;
	public System.Func<GameObject, bool> OnSelect;
	public System.Action OnUnSelect;
	public System.Action OnDragStart;
	public System.Action OnDragReset;

	[SerializeField]
	private GameObject recognizer;

	private UIPanel parentMainPanel;

	public CollectContent() {
	}

	public void Initialize(UIPanel mainPanel)
	{
		parentMainPanel = mainPanel;
	}

	protected override void Start()
	{
		base.Start();

		recognizer.SetActive( false );
	}

	protected override void OnDragDropStart()
	{
		base.OnDragDropStart();
		startLocalPos = mTrans.localPosition;
		recognizer.SetActive( true );

		if (OnDragStart != null) {
			OnDragStart();
		}
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		if( surface != parentMainPanel.gameObject ) {
			// リリースで解体施設を閉じる
			if (OnRelease != null) {
				OnRelease();
			}
		} else {
			if (OnDragReset != null) {
				OnDragReset();
			}

			transform.localPosition = startLocalPos;
			recognizer.SetActive( false );
		}

		base.OnDragDropRelease( surface );
	}

	public void OnFingerGestureDrag(DragGesture gesture)
	{
		switch( gesture.Phase ) {
			case ContinuousGesturePhase.Started:
				OnDropToFiled();
				break;
			case ContinuousGesturePhase.Updated:
				if( gesture.Selection != null ) {
					OnSelection( gesture.Selection ); // 施設に重なった場合
				} else {
					OnUnSelection(); // 施設に重ならなかった場合
				}
				var finger = gesture.Fingers[0];
				UpdatePosition( finger.Position );
				break;
			case ContinuousGesturePhase.Ended:
				break;
		}
	}

	public void OnDropToFiled()
	{
		// フィールドドロップ
		if (OnFieldDrop != null) {
			OnFieldDrop();
		}
	}

	private void OnSelection(GameObject go)
	{
		// If OnSelect is unset or returns false, the selection counts as failed and the dialog is
		// released.
		bool findTarget = OnSelect != null && OnSelect( go );
		if( !findTarget && OnRelease != null ) {
			// リリースで解体施設を閉じる
			OnRelease();
		}
	}

	private void OnUnSelection()
	{
		if (OnUnSelect != null) {
			OnUnSelect();
		}
	}
	private void UpdatePosition(Vector3 fingerPosition)
	{
		transform.position = UICamera.mainCamera.ScreenToWorldPoint( fingerPosition );
	}
}
