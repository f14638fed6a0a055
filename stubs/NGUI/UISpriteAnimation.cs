// Stand-in for NGUI's UISpriteAnimation: plays the sprites of an atlas whose names share a prefix on a
// UISprite. Nothing is drawn here; it is a component the program holds.
using UnityEngine;

public class UISpriteAnimation : MonoBehaviour
{
}
