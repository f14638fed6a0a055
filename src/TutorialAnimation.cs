/*
 * Passes the end of an animation to whichever callback is set, and does nothing when none is set.
 */
using System;
using UnityEngine;

///入手した際に表示される演出アニメ制御
public class TutorialAnimation : MonoBehaviour {

	public Action AnimationEnd {
		set { animationEnd = value; }
		get { return animationEnd; }
	}
	
	private Action animationEnd = null;
	
	public void OnAnimationEnd() {
		if (animationEnd != null) {
			animationEnd();
		}
	}
	
}
