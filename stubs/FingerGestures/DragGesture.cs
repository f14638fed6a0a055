// Stands in for FingerGestures: DragGesture, fingers moving over the screen, which FingerGestures raises for
// the host's drag.
using UnityEngine;

public class DragGesture : ContinuousGesture
{
	internal DragGesture(FingerGestures.Finger finger, GameObject selection, ContinuousGesturePhase phase, Vector2 deltaMove)
		: base(new[] { finger }, finger.Position, selection)
	{
		Phase = phase;
		// Recognized from its start until it ends.
		State = phase == ContinuousGesturePhase.Ended ? GestureRecognitionState.Ended : GestureRecognitionState.Started;
		DeltaMove = deltaMove;
	}

	/// <summary>How far the fingers moved since the last report, in pixels.</summary>
	public Vector2 DeltaMove { get; private set; }
}
