// Stands in for FingerGestures: DragGesture, fingers moving over the screen. The stand-in raises none.
using System.Collections.Generic;
using UnityEngine;

public class DragGesture : ContinuousGesture
{
	DragGesture(IList<FingerGestures.Finger> fingers, Vector2 position, GameObject selection)
		: base(fingers, position, selection)
	{
	}

	/// <summary>How far the fingers moved since the last report, in pixels.</summary>
	public Vector2 DeltaMove { get; private set; }
}
