/*
 * Name entry step. Blank input is rejected with a dialog. Any other name is checked through
 * TutorialModel. On success, the name is stored in AvatarCreateController and the confirm view is
 * pushed. On failure, confirm is re-enabled and a dialog is shown.
 */
using UnityEngine;

public class AvatarNameSelectView : BaseUI {
    [SerializeField] private UIInput input;

	[SerializeField] private UIButton confirmButton;

	private AvatarCreateConfirmView confirmView;
    
	public virtual void OnOKButtonClicked()
    {
        // Whitespace-only input counts as empty; for example "  " trims to length 0. Closing the
        // dialog clears the field.
        if (input.value == string.Empty || input.value.Trim().Length == 0)
        {
            ConfirmDialog dialog = ConfirmDialog.Generate(
				Localization.Get("AvatarNameSelectView.UserName.NoChange"),
				Localization.Get("AvatarNameSelectView.UserName.Confirm.Close"));
            dialog.onOK = (c) => { input.value = string.Empty; };

			return;
		}
		
		// Kept disabled while the check runs so repeated taps send no extra requests. The failure
		// callback turns it back on.
		confirmButton.isEnabled = false;
		
		TutorialModel.CheckNickname(input.value, () => {
			if (!AlreadyDestroyed())
			{
				confirmButton.isEnabled = false;
				
				AvatarCreateController.Instance.userName = input.value;
				
				confirmView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarCreateConfirmView>("AvatarCreate_03_Confirm");
				confirmView.Initialize();
				
				navigation.BaseUI.AddChild(confirmView);
				navigation.PushUI(confirmView, true);
			}
		}, (msg) => {
			confirmButton.isEnabled = true;
			
			ConfirmDialog dialog = ConfirmDialog.Generate(
					Localization.Get("AvatarNameSelectView.UserName.Confirm.Failed"),
					Localization.Get("AvatarNameSelectView.UserName.Confirm.Close"));
            dialog.onOK = (c) => { input.value = string.Empty; };
		});
    }
}
