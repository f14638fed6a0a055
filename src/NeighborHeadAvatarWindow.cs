/*
 * Shows the head avatar, name, generation and rank of a neighbor from the visit history, and
 * offers a visit to that neighbor's territory. Initialize must run before Start: it stores the
 * history and adds a loading icon, which Start removes after requesting the NGUI avatar. Visiting
 * closes the window, may show a butler warning first, then asks the player to pick an avatar to
 * send.
 */
using UnityEngine;

public class NeighborHeadAvatarWindow : WindowUI
{
    NeighborVisitHistoryModel history;

    [SerializeField] UILabel playerName;
    [SerializeField] UILabel generation;
    [SerializeField] UISprite rankIcon;
    [SerializeField] UISprite rankStarIcon;
    [SerializeField] UISprite rankBgIcon;
    [SerializeField] GameObject nguiAvatarPos;
    [SerializeField] GameObject ballon;
    GameObject loadingIcon;

    public void Initialize(NeighborVisitHistoryModel hisotry)
    {
        history = hisotry;
        loadingIcon = Util.InstantiateTo(gameObject, SingletonBehaviour<SharedPrefab>.Instance.Find("LoadingIcon"));
    }

    public void OnNeighborVisit()
    {
        OnCloseButtonClicked();

        // When the house is over capacity and marriage is possible, the warning is shown first,
        // and avatar selection opens only once it disappears.
        if (SingletonBehaviour<AvatarManager>.Instance.IsCapacityOver && SingletonBehaviour<AvatarManager>.Instance.IsPossibleMarriage)
        {
            var popup = SingletonBehaviour<UIManager>.Instance.PresentUI<ButlerMessagePopup>("ButlerMessagePopup");
            popup.Initialize(Localization.Get("ButlerMessagePopup.MyHouseInventoryMax"), null);
            popup.OnDisappeared = OpenAvatarMenu;
        }
        else
        {
            OpenAvatarMenu();
        }
    }

    void OpenAvatarMenu()
    {
        SingletonBehaviour<AvatarManager>.Instance.SelectAvatarForOtherTerritory(
            avatar => IngameController.Instance.VisitFriend(avatar, history.user.userId)
        );
    }

    private void Start()
    {
        SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(
            history.avatar,
            nguiAvatarPos,
            depth: 0
        );

        Destroy(loadingIcon);
        ballon.SetActive(true);
        playerName.text = history.user.Nickname;
        // The label puts the generation number before the fixed head-of-family text.
        generation.text = string.Format("{0}代　当主", history.user.generationNumber.ToString());

        var mstRank = history.user.MstRank;
        // All three rank sprites are chosen from the same rank level.
        rankIcon.spriteName     = MstRank.GetRankIconPath(mstRank.level);
        rankStarIcon.spriteName = MstRank.GetRankStarIconPath(mstRank.level);
        rankBgIcon.spriteName   = MstRank.GetRankBgIconPath(mstRank.level);
    }
}
