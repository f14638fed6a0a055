/*
 * Lets the player preview candidate head avatars for the chosen gender and confirm one. Initialize
 * locks the buttons, shows a loading icon and requests candidates. Each reply goes through
 * RefreshView, which shows the candidate at index, and OnReady unlocks the buttons once that
 * avatar is ready. NextCandidateHead steps through the batch and requests a new batch after the
 * last one. OnOkButton sends the chosen index and the stored nickname to create the avatars, then
 * pushes a BrotherView with the result.
 */
using UnityEngine;

public class AvatarCreateConfirmView : BaseUI {
	private BrotherView brotherView;
	
	/// <summary>
	/// Current batch of candidates. It is set to null when a request starts and replaced by each
	/// reply.
	/// </summary>
	private AvatarModel[] headModels;
	/// <summary>
	/// Position in headModels of the shown candidate, also sent as the selection in OnOkButton.
	/// </summary>
	private int index;
	
	private AvatarModel.Gender gender;
	
	[SerializeField] private Prefab uiAvatarPrefab;
	[SerializeField] private GameObject uiAvatarPos;
	
	[SerializeField] private GameObject loadingIcon;
	
	[SerializeField] private UIButton okButton;
	[SerializeField] private UIButton cancelButton;
	[SerializeField] private UILabel cancelLabel;
	
	public void Initialize()
    {
		Util.DeleteAllChildren(uiAvatarPos.transform);

		cancelButton.isEnabled = false;
		cancelLabel.color = Color.gray;
		okButton.isEnabled = false;
		
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon);
		
		gender = AvatarCreateController.Instance.gender;
		
		HeadAvatarModelsGet();
	}
	
	private void HeadAvatarModelsGet()
	{
		headModels = null;
		TutorialModel.HeadAvatarCandidates(gender, (models) => {
			// The reply may come back after this view is gone, so the update is skipped in that
			// case.
			if (!AlreadyDestroyed())
			{
				headModels = models;
				RefreshView();
			}
			// NOTE: このAPIはallow_faildのため#onError:nilでよい
		}, null); // Error message will display automatically
	}
	
	private void RefreshView()
	{
		Util.DeleteAllChildren(uiAvatarPos.transform);
		
		var avatarModel = headModels[index];
		var uiAvatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
		var uiAvatar = uiAvatarObj.GetComponent<UIAvatar>();
        uiAvatar.ReceiveSetting(avatarModel, null, true, null, false);

		NGUIAvatarControl control = uiAvatar.Control;
		// OnReady removes the loading icon and unlocks both buttons, so they stay disabled until
		// this avatar reports ready.
		control.onReady = OnReady;
	}
	
	public void OnReady()
	{
		Util.DeleteAllChildren(loadingIcon.transform);
		
		cancelButton.isEnabled = true;
		cancelLabel.color = Color.white;
		okButton.isEnabled = true;
	}
	
	public void NextCandidateHead()
	{
		SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon);
		
		index++;
		
		cancelButton.isEnabled = false;
		cancelLabel.color = Color.gray;
		okButton.isEnabled = false;
		
		// Past the last candidate, index wraps to 0 and a fresh batch is requested. For example,
		// with 3 candidates a press at index 2 makes index 3, and 3 <= 3 triggers the refetch.
		if(headModels.Length <= index)
		{
			index = 0;
			
			HeadAvatarModelsGet();
		}
		else
		{
			RefreshView();
		}
	}
	
	public void OnOkButton()
    {
		cancelButton.isEnabled = false;
		cancelLabel.color = Color.gray;
		okButton.isEnabled = false;
		
		AvatarCreateController.Instance.selectAvatarNumber = index;
		
		string nickname = AvatarCreateController.Instance.userName;
		
		SingletonBehaviour<GameController>.Instance.User.Nickname = nickname;
		
		TutorialModel.CreateAvatars(index, nickname, (models) => {
			if (!AlreadyDestroyed())
			{
				brotherView = SingletonBehaviour<UIManager>.Instance.GenerateUI<BrotherView>("AvatarCreate_04_Brother");
				brotherView.Initialize(models);
				
				navigation.BaseUI.AddChild(brotherView);
				navigation.PushUI(brotherView, true);
			}
			// NOTE: このAPIはallow_faildのため#onError:nilでよい
		}, null); // Error message will display automatically
    }
}
