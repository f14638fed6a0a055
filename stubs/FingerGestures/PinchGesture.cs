// Stands in for FingerGestures: PinchGesture, two fingers moving apart or together. The stand-in raises
// none.
using System.Collections.Generic;
using UnityEngine;

public class PinchGesture : ContinuousGesture
{
	PinchGesture(IList<FingerGestures.Finger> fingers, Vector2 position, GameObject selection)
		: base(fingers, position, selection)
	{
	}

	/// <summary>How much the gap between the fingers changed since the last report, in pixels.</summary>
	public float Delta { get; private set; }
}
