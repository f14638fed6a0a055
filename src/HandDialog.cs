/*
 * Hand-tool dialog for a nursery child that also owns a remaining-time panel attached to itself.
 * Its bounds cover both the dialog and that panel. Each selection hides the timer panel and runs
 * the base selection. It praises a child only when the drag has newly entered it, which
 * isTargetOut tracks. Closing the dialog also closes the timer.
 */
using UnityEngine;

public class HandDialog : CollectDialogBase {
	private RemainingTime remainingTime;
	private Bounds allBounds;
	private bool isTargetOut = true;

	public HandDialog() {
	}

	public void Initialize(NurseryChild child, Vector3 handUIOffset, Vector3 remainingUIOffset, System.Action<int, System.Action<int, Vector3>> onDiamondUsed)
	{
		base.Initialize(child.transform, handUIOffset);
		remainingTime = SingletonBehaviour<UIManager>.Instance.GenerateUI<RemainingTime>("RemainingTime");
		Util.Reparent( this.gameObject, remainingTime.gameObject );
		remainingTime.transform.localPosition = remainingUIOffset;
		remainingTime.Initialize(child.Counter);
		remainingTime.OnCrystalUsed = onDiamondUsed;

		var remainingTimePanel = remainingTime.MainPanel;
		Bounds b;
		// The timer panel's box collider, converted into this dialog's local space, is added to
		// the bounds. Without a collider, a unit box at the origin is used instead.
		if (remainingTimePanel != null && remainingTimePanel.gameObject.collider != null) {
			var box = (BoxCollider)remainingTimePanel.gameObject.collider;
			// this.gameObjectからの相対位置
			var center = this.transform.InverseTransformPoint(remainingTimePanel.transform.position);
			b = new Bounds(center + box.center, box.size );
		} else {
			b = new Bounds( Vector3.zero, Vector3.one );
		}

		var all = base.GetBounds();
		allBounds = new Bounds( all.center, all.size );
		allBounds.Encapsulate( b );
	}

	public override bool OnSelect( GameObject surface )
	{
		if( remainingTime != null && remainingTime.MainPanel.gameObject.activeSelf ) {
			remainingTime.MainPanel.gameObject.SetActive(false);
		}
		base.OnSelect( surface );

		NurseryChild child = surface.GetComponent<NurseryChild>();
		if( child != null ) {
			// Praise fires once per entry, because moving onto another object or onto nothing
			// resets the flag.
			if( isTargetOut ) {
				// ターゲットが変更されていれば褒める
				isTargetOut = false;
				child.Praise();
			}
		} else {
			isTargetOut = true;
		}

		return true;
	}

	public override void OnUnSelect()
	{
		isTargetOut = true;
	}

	public override void Close( bool animation )
	{
		if( remainingTime != null ) {
			remainingTime.Close();
		}
		base.Close( animation );
	}

	public override Bounds GetBounds()
	{
		return allBounds;
	}
}
