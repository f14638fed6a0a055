/*
 * A confirm dialog that shows a player's avatar item below its message. GenerateDialog presents
 * the prefab and fills the labels through UpdateView, then instantiates the avatar item under
 * descriptionContent and initializes it with the player.
 */
using UnityEngine;

public class FriendRequestConfirmDialog : ConfirmDialog
{
	[SerializeField]
	private GameObject descriptionContent;

	[SerializeField]
	private Prefab playerAvatarItemPrefab;

	public static FriendRequestConfirmDialog GenerateDialog(string message, string okString, string cancelString, PlayerModel player)
	{
		FriendRequestConfirmDialog friendRequestConfirmDialog = UIManager.Instance.PresentUI<FriendRequestConfirmDialog>("FriendRequestConfirmDialog");
		friendRequestConfirmDialog.Initialize(message, okString, cancelString, player);
		return friendRequestConfirmDialog;
	}

	private void Initialize(string message, string okString, string cancelString, PlayerModel player)
	{
		// As in the base UpdateView, a null cancelString hides the cancel button.
		UpdateView(message, okString, cancelString);
		GameObject obj = Util.InstantiateTo(descriptionContent, playerAvatarItemPrefab);
		PlayerAvatarItem component = obj.GetComponent<PlayerAvatarItem>();
		component.Initialize(player);
	}
}
