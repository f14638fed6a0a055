using UnityEngine;

/// <summary>
/// Plays a sound effect when the button on the same object is clicked. Disabling the component
/// silences the button, and removing it does the same for good.
/// </summary>
public class UIButtonSe : MonoBehaviour
{
	[SerializeField]
	private string se = "se_common_decide";

	/// <summary>
	/// NGUI sends OnClick to disabled components too, so the enabled flag is checked here.
	/// </summary>
	private void OnClick()
	{
		if (!base.enabled || string.IsNullOrEmpty(se))
		{
			return;
		}
		SingletonBehaviour<SoundManager>.Instance.PlaySound(se);
	}
}
