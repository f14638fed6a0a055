/*
 * Destroys its own GameObject during Awake, so the button disappears as soon as it loads.
 */
using UnityEngine;
public class DebugButton : MonoBehaviour
{
	public void Awake()
	{
		Destroy(gameObject);
	}
}
