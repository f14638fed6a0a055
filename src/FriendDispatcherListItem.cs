/*
 * Shows one friend's business request in a list: icon, nickname, rank name, title, stars and
 * state. The button hands the model back through onSelectRequest.
 */
using UnityEngine;

public class FriendDispatcherListItem : MonoBehaviour
{
	[SerializeField]
	AvatarIconView iconView;

	[SerializeField]
	UILabel userNameLabel;

	[SerializeField]
	UILabel rankNameLabel;

	[SerializeField]
	UILabel requestTitleLabel;

	[SerializeField]
	LevelStars requestStars;

	[SerializeField]
	BusinessRequestStateObjects requestState;

	BusinessFriendDispatcherModel dispatcherModel;

	public System.Action<BusinessFriendDispatcherModel> onSelectRequest;

	/// <summary>
	/// Refreshes the request state every frame, so Initialize must set dispatcherModel before the
	/// first Update.
	/// </summary>
	void Update()
	{
		requestState.UpdateState(dispatcherModel.businessRequest, false);
	}

	public void Initialize(BusinessFriendDispatcherModel model)
	{
		dispatcherModel = model;
		UpdateView();
	}

	private void UpdateView()
	{
		iconView.Model = dispatcherModel.businessRequest.Avatar;
		userNameLabel.text = dispatcherModel.player.Nickname;
		rankNameLabel.text = dispatcherModel.player.MstRank.name;
		requestTitleLabel.text = dispatcherModel.businessRequest.EvtBusinessRequest.name;
		requestStars.SetSprites(dispatcherModel.businessRequest.star);
		requestState.UpdateState(dispatcherModel.businessRequest, false);
	}

	public void OnShowRequestButtonClicked()
	{
		if (onSelectRequest != null)
		{
			onSelectRequest(dispatcherModel);
		}
	}
}
