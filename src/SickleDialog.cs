/*
 * Sickle version of the collect dialog, created through the UI manager at a target. Selecting a
 * completed plow field collects its harvest.
 */
using UnityEngine;

public class SickleDialog : CollectDialogBase {
	public SickleDialog() {
	}

	public static SickleDialog Generate(GameObject target, Vector3 offset)
	{
		var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<SickleDialog>( "SickleDialog" );
		ui.Initialize( target.transform, offset );
		return ui;
	}
	public override bool OnSelect(GameObject facilityObj)
	{
		base.OnSelect( facilityObj );

		// Other objects report success, so the drag goes on.
		bool result = true;
		var plow = facilityObj.GetComponent<PlowFieldFacility>();
		if( plow != null && plow.FacilitySlot.IsCompleted ) {
			result = plow.FacilitySlot.Collect();
		}

		return result;
	}
}
