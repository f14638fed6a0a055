// Stand-in for NGUI's UIDraggableCamera: a camera that UIDragCamera components move by dragging. Nothing
// is dragged here.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UIDraggableCamera : MonoBehaviour
{
}
