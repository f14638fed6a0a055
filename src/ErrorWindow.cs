/*
 * Base error window that shows an error message, sets a butler avatar if one is assigned, and
 * closes on OK. Subclasses override SetError to use the detail text.
 */
using UnityEngine;

public class ErrorWindow : WindowUI
{
	[SerializeField]
	protected UILabel errorLabel;

	[SerializeField]
	UIAvatar uiAvatar;

	public virtual void SetError(string  error, string detail)
	{
		errorLabel.text = error;

		// 執事のアバターをセットする
		// ユーザー操作が不可能なのでReceiveSettingを呼ぶ
		if(uiAvatar != null)
		{
			uiAvatar.ReceiveSetting(AvatarModel.Dummy.Butler);
		}
	}

	public void OnOKButton()
	{
		Close();
	}

}
