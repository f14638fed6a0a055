/*
 * GUI hook that runs in the editor and in play mode and does nothing unless show is enabled.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class IngameCameraMonitor : MonoBehaviour
{
	public bool show = false;

	public void OnGUI()
	{
		if(!show)
		{
			return;
		}

		if (Application.isPlaying && SingletonBehaviour<IngameCamera>.Exist)
		{
		}
	}
}
