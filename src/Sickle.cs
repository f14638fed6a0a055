/*
 * Standalone sickle that the player drags to harvest plowed fields. Finger drags move it under the
 * finger and collect from any completed field it passes over. Once a gesture drag has started,
 * isDroped is set, so the later drag-drop release fires OnRelease. A release before that snaps the
 * sickle back and hides the recognizer.
 */
using UnityEngine;

public class Sickle : UIDragDropItem {

	private bool isDroped;
	protected Vector3 startLocalPos;

	public System.Action OnFieldDrop;
	public System.Action OnRelease;

	[SerializeField]
	private GameObject recognizer;

	public Sickle() {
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
	}

	protected override void OnDragDropRelease(GameObject surface)
	{
		if( isDroped ) {
			// リリースで解体施設を閉じる
			if (OnRelease != null) {
				OnRelease();
			}
		} else {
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
		isDroped = true;
		if (OnFieldDrop != null) {
			OnFieldDrop();
		}
	}

	private void OnSelection(GameObject go)
	{
		var field = go.GetComponent<PlowFieldFacility>();
		if (field != null && field.FacilitySlot.IsCompleted) {
			var result = field.FacilitySlot.Collect();
			// A failed collect ends the tool use at once, just as a release does.
			if (!result && OnRelease != null) {
				// リリースで解体施設を閉じる
				OnRelease();
			}
		}
	}

	private void UpdatePosition(Vector3 fingerPosition)
	{
		transform.position = UICamera.mainCamera.ScreenToWorldPoint( fingerPosition );
	}
}
