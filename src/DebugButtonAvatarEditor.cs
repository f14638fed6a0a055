/*
 * Button handler that forwards a click to IngameController.MoveDNAManipulate.
 */
using UnityEngine;

public class DebugButtonAvatarEditor : MonoBehaviour
{
	public void OnMoveToDNAManipulate()
	{
		IngameController.Instance.MoveDNAManipulate();
	}
}
