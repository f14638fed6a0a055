/*
 * Basket version of the collect dialog: it is created through the UI manager and anchored to a
 * target, and each selection collects from a tree slot that has finished growing.
 */
using UnityEngine;

public class BasketDialog : CollectDialogBase {
	public BasketDialog() {
	}

	public static BasketDialog Generate(GameObject target, Vector3 offset)
	{
		var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<BasketDialog>( "BasketDialog" );
		ui.Initialize( target.transform, offset );
		return ui;
	}

	public override bool OnSelect(GameObject facilityObj)
	{
		base.OnSelect( facilityObj );

		// Objects without a tree slot, and slots still growing, report success, so the drag goes
		// on.
		bool result = true;
		var slot = facilityObj.GetComponent<TreeSlot>();
		if( slot != null && slot.IsCompleted ) {
			result = slot.Collect();
		}

		return result;
	}
}
