/*
 * Wraps OwnerInfoView and handles its visit request. For the current user's own id it goes home.
 * For another player it visits after an avatar is chosen, first showing a butler message when the
 * house is full.
 */
using UnityEngine;

public class OwnerInfoWindow : WindowUI {
	[SerializeField]
	private OwnerInfoView view;

	public void Initialize(PlayerModel owner) {
		view.Initialize(owner);
		view.onVisitToButtonClick = OnVisitToButtonClick;
	}

	public void OnVisitToButtonClick(int playerId) {
		// 説明：自分の家にいったん移動して、アバターの最大数を超えていないものに家の管理者つまり自分のアバターを選択するので
		// 家にいるアバター達の数は通常と違い、Workable(働けるかどうか)がtrueである全てのアバターの数で比較します
		var myHouseFacility = SingletonBehaviour<GameController>.Instance.Facilities.MyHouse;
		var workableAvatars = SingletonBehaviour<GameController>.Instance.Avatars.FindAll(a => a.Workable);
		var numOfAvatars = workableAvatars.Count;
		// The house counts as full when workable avatars reach capacity: with Capacity 10, ten
		// workable avatars count as full.
		var full = myHouseFacility.Capacity <= numOfAvatars;

        if (SingletonBehaviour<GameController>.Instance.User.id == playerId)
        {
            IngameController.Instance.BackToHome();
        }
        else if (full)
        {
            // The visit starts only after the message popup has disappeared.
            ButlerMessage(delegate(){
                VisitTo(playerId);
            });
        }
        else
        {
            VisitTo(playerId);
        }
    }

	private void ButlerMessage(System.Action onDisappeared) {
        var popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
        popup.Initialize(Localization.Get("ButlerMessagePopup.MyHouseInventoryMax"), null);
        popup.OnDisappeared = delegate() {
            if (onDisappeared != null) { onDisappeared(); }
        };
	}

	private void VisitTo(int playerId) {
        // The chosen avatar enters the other player's territory with visitor permission.
        SingletonBehaviour<AvatarManager>.Instance.SelectAvatarForOtherTerritory(delegate(AvatarModel avatar) {
            IngameController.Instance.VisitFriend(avatar, playerId, NeighborModel.Permission.Visitor);
		});
	}

	public void OnCloseButtonClick() {
		Close();
	}
}
