// Stand-in for NGUI's UIDragScrollView: on an item, passes drags on it to its scroll view. Nothing is
// dragged here; it is a component the program switches on and off.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
}
