/*
 * Destruction-tool dialog. It shows a given item on its draggable content and passes selections of
 * its own target to a listener that the caller sets.
 */
using UnityEngine;

public class DestructionDialog : CollectDialogBase {
	private System.Func<GameObject, bool> selectListener;
	public DestructionDialog() {
	}

	public static DestructionDialog Generate(GameObject target, Vector3 offset)
	{
		var ui = SingletonBehaviour<UIManager>.Instance.PresentUI<DestructionDialog>( "DestructionDialog" );
		ui.Initialize( target.transform, offset );
		return ui;
	}

	public void SetToolItem( ItemModel toolItem ) {
		var invenItem = content.GetComponent<InventoryItem>();
		invenItem.Initialize(toolItem);
	}

	public void SetOnSelectListener( System.Func<GameObject, bool> listener ) {
		selectListener = listener;
	}

	public override bool OnSelect(GameObject facilityObj)
	{
		base.OnSelect( facilityObj );

		// A missing or destroyed target fails, so the dialog is released. Any other object returns
		// true and keeps the drag going, and only the target itself reaches the listener.
		if( target.Equals(null) || target.gameObject.Equals(null)) {
			return false;
		}

		if( !target.gameObject.Equals(facilityObj) ) {
			return true;
		}

		if( selectListener == null ) {
			return false;
		}

		bool result = selectListener(facilityObj);
		return result;
	}
}
