/*
 * Tooltip that shows a message near a target transform. It forces its render queue to 2999 when it
 * has a main panel.
 */
using UnityEngine;

public class MessagePlate : ToolTipUI
{
	[SerializeField]
	protected UILabel label;

	public override void SetRenderQueue()
	{
		if(mainPanel != null)
		{
			this.BaseRenderQueue = 2999;
		}
	}

	public void Initialize(GameObject target, Vector3 offset, string message)
	{
		base.Initialize(target.transform, offset);
		label.text = message;
	}
}
