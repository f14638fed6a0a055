/*
 * Shared base for tool dialogs. Initialize binds the content's delegates to this dialog's
 * handlers, so starting a drag stops camera steering, a drop that resets restores it, and a
 * release closes the dialog. Subclasses call the base OnSelect before applying their tool. The
 * base hides the main panel on the first selection and switches the camera to finger-point mode.
 */
using UnityEngine;

public class CollectDialogBase : ToolTipUI {
	[SerializeField]
	private UIPanel dragObjectRootPanel;

	[SerializeField]
	protected CollectContent content;

	public System.Action OnClose;

	public CollectDialogBase() {
	}

	public override void Initialize(Transform target, Vector3 offset, Vector3? localOffset = null)
	{
		base.Initialize(target, offset, localOffset );
		content.Initialize( mainPanel );
		content.OnFieldDrop = this.OnFieldDrop;
		content.OnRelease = OnItemRelease;
		content.OnSelect = OnSelect;
		content.OnUnSelect = OnUnSelect;
		content.OnDragReset = OnDragReset;
		content.OnDragStart = OnDragStart;
	}

	private void Start()
	{
		// Keeps the dragged tool drawn above the dialog's main panel.
		dragObjectRootPanel.depth = mainPanel.depth + 1;
	}

	private void OnDragStart()
	{
		SingletonBehaviour<IngameCamera>.Instance.SetSteer(false);
	}

	private void OnDragReset()
	{
		SingletonBehaviour<IngameCamera>.Instance.SetSteer(true);
	}

	public virtual bool OnSelect(GameObject facilityObj)
	{
		if (mainPanel.gameObject.activeSelf) {
			mainPanel.gameObject.SetActive(false);
			SingletonBehaviour<IngameCamera>.Instance.IntoFingerPointMode();
		}
		return false;
	}

	public virtual void OnUnSelect()
	{
	}

	private void OnFieldDrop()
	{
	}

	private void OnItemRelease()
	{
		SingletonBehaviour<IngameCamera>.Instance.SetSteer(false);
		Close(false);
	}

	public override void Close( bool animation )
	{
		if (content != null) {
			// Closing stops any drag in progress first, and the camera then returns to drag mode
			// whatever caused the close.
			content.StopDragging(null);
		}
		SingletonBehaviour<IngameCamera>.Instance.IntoDragMode();

		base.Close( animation );
		if (OnClose != null) {
			OnClose();
		}
	}
}
