// Stands in for FingerGestures: the per-finger events FingerDownEvent, FingerUpEvent and
// FingerConcentrationEvent (a finger held on one spot), which FingerGestures raises for the host's drag and
// long press.
using UnityEngine;

public abstract class FingerEvent
{
	public FingerGestures.Finger Finger { get; protected set; }

	/// <summary>The object under the finger, or null.</summary>
	public GameObject Selection { get; protected set; }
}

public class FingerDownEvent : FingerEvent
{
	internal FingerDownEvent(FingerGestures.Finger finger, GameObject selection)
	{
		Finger = finger;
		Selection = selection;
	}
}

public class FingerUpEvent : FingerEvent
{
	internal FingerUpEvent(FingerGestures.Finger finger, GameObject selection)
	{
		Finger = finger;
		Selection = selection;
	}
}

public class FingerConcentrationEvent : FingerEvent
{
	internal FingerConcentrationEvent(FingerGestures.Finger finger, GameObject selection, FingerConcentrationPhase phase, float elapsedTime)
	{
		Finger = finger;
		Selection = selection;
		Phase = phase;
		ElapsedTime = elapsedTime;
	}

	public FingerConcentrationPhase Phase { get; private set; }

	/// <summary>Seconds the finger has been held.</summary>
	public float ElapsedTime { get; private set; }
}
