// Stands in for FingerGestures: ContinuousGesture, a gesture that lasts (a drag, a pinch) and reports its
// Phase each time it changes.
using System.Collections.Generic;
using UnityEngine;

public abstract class ContinuousGesture : Gesture
{
	protected ContinuousGesture(IList<FingerGestures.Finger> fingers, Vector2 position, GameObject selection)
		: base(fingers, position, selection)
	{
	}

	public ContinuousGesturePhase Phase { get; protected set; }
}
