// Stands in for FingerGestures: the states and phases of gestures and finger events.

public enum GestureRecognitionState
{
	Started,
	Ended,
}

public enum ContinuousGesturePhase
{
	None,
	Started,
	Updated,
	Ended,
}

public enum FingerConcentrationPhase
{
	Began,
	Staying,
	Canceled,
}
