/*
 * Hosts one CollaboratorAvatarListView for a business request. The view is created, initialized
 * and set as root only on the first call, so later calls with another request leave it unchanged.
 */
using UnityEngine;

/// <summary>
/// 働きアバター一覧ウィンドウ.
/// </summary>
public class CollaboratorAvatarListWindow : WindowUI
{
	/// <summary>
	/// 働きアバター一覧
	/// </summary>
	CollaboratorAvatarListView collaboratorAvatarListView;

	/// <summary>
	/// 依頼主
	/// </summary>
	/// <param name="rm">BusinessRequestModel</param>
	public void Initialize(BusinessRequestModel rm)
	{
		if (collaboratorAvatarListView == null)
		{
			collaboratorAvatarListView = SingletonBehaviour<UIManager>.Instance.GenerateUI<CollaboratorAvatarListView>("CollaboratorAvatarListView");
			collaboratorAvatarListView.Initialize(rm);
			SetRootUI(collaboratorAvatarListView);
		}
	}
}
