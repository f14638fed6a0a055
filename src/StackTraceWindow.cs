/*
 * Error window that also shows the detail text as a trace and refits its collider.
 */
using UnityEngine;

public class StackTraceWindow : ErrorWindow
{
	[SerializeField]
	UILabel traceLabel;

	public override void SetError(string error, string detail)
	{
		base.SetError(error, detail);
		traceLabel.text = detail;
		NGUITools.UpdateWidgetCollider(traceLabel.gameObject);
	}

}
