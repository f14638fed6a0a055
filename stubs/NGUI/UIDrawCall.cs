// Stand-in for NGUI's UIDrawCall: the batch a widget is drawn in. Nothing is drawn here, so no widget has
// one; the type is here for the members the program reads when one exists.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public int finalRenderQueue;
}
