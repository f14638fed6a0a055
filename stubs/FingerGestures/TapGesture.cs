// Stands in for FingerGestures: TapGesture, a tap, sent with the message OnTap.
using UnityEngine;

public class TapGesture : Gesture
{
	internal TapGesture(FingerGestures.Finger finger, GameObject selection)
		: base(new[] { finger }, finger.Position, selection)
	{
		State = GestureRecognitionState.Ended;
	}
}
