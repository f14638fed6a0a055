// Stand-in for NGUI's UIFont: a bitmap font that labels are drawn with. Nothing is drawn here; it is an
// object labels hold.
using UnityEngine;

public class UIFont : MonoBehaviour
{
}
