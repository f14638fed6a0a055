/*
 * Screen transition that uses the open, close and wait behavior of TransitionBase unchanged.
 */
using UnityEngine;

public class ScreenTransition : TransitionBase
{
}
