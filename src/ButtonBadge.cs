/*
 * Shows or hides the badge by toggling its own GameObject's active state.
 */
using UnityEngine;

public class ButtonBadge : MonoBehaviour
{
	public bool IsEnable{
		get{
			return gameObject.activeSelf;
		}
		set{
			gameObject.SetActive(value);
		}
	}
}
