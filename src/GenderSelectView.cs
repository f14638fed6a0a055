/*
 * First creation step. Each gender button stores its choice in AvatarCreateController, disables
 * both buttons and pushes the name entry view onto the shared navigation. The confirm view later
 * reads this gender to request head candidates.
 */
using UnityEngine;

public class GenderSelectView : BaseUI {
	private AvatarNameSelectView nameView;
	
	[SerializeField] private UIButton maleButton;
	[SerializeField] private UIButton femaleButton;
	
	public void OnMaleButton()
    {
		// Both buttons are disabled so that only one choice gets pushed.
		maleButton.isEnabled = false;
		femaleButton.isEnabled = false;
		
		AvatarCreateController.Instance.gender = AvatarModel.Gender.Male;
		
		nameView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarNameSelectView>("AvatarCreate_02_Name");
		
        navigation.BaseUI.AddChild(nameView);
		navigation.PushUI(nameView, true);
    }
	
	public void OnFemaleButton()
    {
		maleButton.isEnabled = false;
		femaleButton.isEnabled = false;
		
		AvatarCreateController.Instance.gender = AvatarModel.Gender.Female;
		
		nameView = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarNameSelectView>("AvatarCreate_02_Name");
		
        navigation.BaseUI.AddChild(nameView);
		navigation.PushUI(nameView, true);
    }
}
