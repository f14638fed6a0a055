// Stand-in for NGUI's UIDragCamera: on an object, passes drags on it to a draggable camera. Nothing is
// dragged here; it keeps the camera it is given.
using UnityEngine;

public class UIDragCamera : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
}
