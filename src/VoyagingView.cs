/*
 * Tooltip, offset by (0, -40, 0) from its target, that embeds a RemainingTime widget for the given
 * counter and passes its crystal use on to onDiamondUsed.
 */
using System;
using UnityEngine;

public class VoyagingView : ToolTipUI {

	// -------------------- Field  --------------------
	[SerializeField] Prefab remainingTimePrefab;
	[SerializeField] GameObject remainingTimePosition;
	RemainingTime remainingTime;
	/// <summary>
	/// Gives the owner access to the embedded widget, for example to call its CloseDiamondWindow.
	/// </summary>
	public RemainingTime RemainingTime {
		get {
			return remainingTime;
		}
	}


	// -------------------- Initializer --------------------
	public void Initialize (RemainingCounter counter, Transform target, Action<int, Action<int, Vector3>> onDiamondUsed = null) {
		base.Initialize (target, new Vector3 (0f, -40f, 0f));

		remainingTime = UIManager.Instance.GenerateUI<RemainingTime> ("RemainingTime");
		Util.Reparent (remainingTimePosition, remainingTime.gameObject);
		remainingTime.Initialize (counter);
		remainingTime.OnCrystalUsed = onDiamondUsed;
	}
}
