// Stands in for FingerGestures: Gesture, what a recognizer hands to its listeners: the fingers that made
// it, where, and the object under it.
using System.Collections.Generic;
using UnityEngine;

public abstract class Gesture
{
	protected Gesture(IList<FingerGestures.Finger> fingers, Vector2 position, GameObject selection)
	{
		Fingers = fingers;
		Position = position;
		Selection = selection;
	}

	public IList<FingerGestures.Finger> Fingers { get; private set; }

	/// <summary>In screen pixels.</summary>
	public Vector2 Position { get; private set; }

	/// <summary>The object under the gesture, or null.</summary>
	public GameObject Selection { get; private set; }

	public GestureRecognitionState State { get; protected set; }
}
