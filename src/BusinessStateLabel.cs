/*
 * Wraps a state label. SetDepth keeps the text one layer above its background, and Blink drives
 * the animator's "blink" flag.
 */
using UnityEngine;

public class BusinessStateLabel : MonoBehaviour
{
	[SerializeField] private Animator animator;
	[SerializeField] private UILabel label;
	[SerializeField] private UISprite background;
	public void SetDepth(int d)
	{
		background.depth = d;
		label.depth = d+1;
	}

	public void Blink(bool b)
	{
		animator.SetBool ("blink", b);
	}
}
