// Stands in for FingerGestures: the per-finger events FingerDownEvent, FingerUpEvent and
// FingerConcentrationEvent (a finger held on one spot). The stand-in raises none.
using UnityEngine;

public abstract class FingerEvent
{
	public FingerGestures.Finger Finger { get; protected set; }

	/// <summary>The object under the finger, or null.</summary>
	public GameObject Selection { get; protected set; }
}

public class FingerDownEvent : FingerEvent
{
	FingerDownEvent() { }
}

public class FingerUpEvent : FingerEvent
{
	FingerUpEvent() { }
}

public class FingerConcentrationEvent : FingerEvent
{
	FingerConcentrationEvent() { }

	public FingerConcentrationPhase Phase { get; private set; }

	/// <summary>Seconds the finger has been held.</summary>
	public float ElapsedTime { get; private set; }
}
