/*
 * Final creation step: OK disables itself and tells AvatarCreateController that avatar creation
 * has ended.
 */
using UnityEngine;

public class AvatarCreateStartView : BaseUI
{
	[SerializeField] private UIButton okButton;
	
	public void OnOkButton()
    {
		okButton.isEnabled = false;
		
		AvatarCreateController.Instance.OnAvatarCreateEnd();
    }
}
