/*
 * Destroys its own GameObject during Awake, so the button disappears as soon as it loads.
 */
using UnityEngine;

public class FeedbackButton : MonoBehaviour
{
	public void Awake()
	{
		Destroy(gameObject);
	}
}
