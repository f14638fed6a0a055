/*
 * Fills one row of the friend list with a player's avatar, rank name, nickname and time since last
 * access, and chooses which action buttons the row shows. The owner calls
 * ReceiveFriendRequestSettings for a pending request or ReceiveFriendSettings for an existing
 * relation. Each one stores the models, maps them to a private status, and hands that status to
 * SwitchingView for drawing. The button handlers later read the stored models and pass them to
 * public callbacks that the owner assigns. One of the two setup methods must run before any
 * handler, because the handlers dereference playerModel.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// フレンドリストで表示するアバターのアイテム
/// </summary>
public class FriendAvatarItem : MonoBehaviour
{
    /// <summary>
    /// Set by both setup methods and read by SwitchingView and every button handler.
    /// </summary>
    private PlayerModel playerModel;

    /// <summary>
    /// Set only by ReceiveFriendRequestSettings and passed to onAccept and onCancel; on an item set
    /// up only through ReceiveFriendSettings it stays null.
    /// </summary>
    private FriendRequestModel requestModel;

    /// <summary>
    /// Set only by ReceiveFriendSettings and passed to onDelete and onCancelBlock.
    /// </summary>
    private FriendModel friendModel;

    /// <summary>
    /// Display states; SwitchingView turns each one into a set of visible buttons.
    /// </summary>
    private enum FriendStatus
    {
        Friend,                  // フレンド
        FriendRequestSent,       // フレンド依頼送信済み（キャンセル）
        FriendRequestReceived,   // フレンド依頼受信済み（承認／拒否）
        Tugutomo,                // つぐとも
        TugutomoRequestSent,     // つぐとも依頼送信済み（キャンセル）
        TugutomoRequestReceived, // つぐとも依頼受信済み（承認／拒否）
        Relative,                // 同じ家族
        Bookmark,                // ブックマーク
        Others,                  // その他
        Block                    // ブロック
    }

    [SerializeField]
    private GameObject thumbnailObj;

    [SerializeField]
    private GameObject buttonContents;

    [SerializeField]
    private UIButton deleteButton;

    [SerializeField]
    private UIButton offerButton;

    [SerializeField]
    private UIButton acceptButton;

    [SerializeField]
    private UIButton acceptRealButton;

    [SerializeField]
    private UIButton cancelButton;

    [SerializeField]
    private UIButton cancelBlockButton;

    [SerializeField]
    private UIButton goToOtherButton;

    [SerializeField]
    private UILabel familyRankLabel;

    [SerializeField]
    private UILabel userNameLabel;

    [SerializeField]
    private UILabel lastAccessedAtLabel;

    /// <summary>
    /// Callbacks assigned by the owner; each is invoked with a null check, so an unassigned one
    /// makes its button do nothing.
    /// </summary>
    public Action<int> onGotoOther;
    public Action<PlayerModel, FriendModel> onDelete;
    public Action<PlayerModel, FriendCategory> onOffer;
    public Action<PlayerModel, FriendRequestModel> onAccept;
    public Action<PlayerModel, FriendRequestModel> onCancel;
    public Action<PlayerModel, FriendModel> onCancelBlock;

    /// <summary>
    /// フレンドリクエスト情報を受け取って表示を設定します
    /// </summary>
    /// <param name="player">プレイヤー情報</param>
    /// <param name="request">フレンドリクエスト情報</param>
    /// <param name="isHome">ホーム画面であるか</param>
    public void ReceiveFriendRequestSettings(PlayerModel player, FriendRequestModel request, bool isHome = true)
    {
        playerModel = player;
        requestModel = request;
        // Others is the fallback. A request that is not new, not Real or Facebook, and whose
        // status is neither sent nor received stays here and shows no buttons.
        FriendStatus status = FriendStatus.Others;

        UserModel userModel = IngameController.Instance.User;
        // This is checked before category, so a new request is always Relative whatever its
        // category, which shows the offer button.
        if (request.IsNew())
        {
            // リレーション依頼
            status = FriendStatus.Relative;
        }
        else if (request.category == FriendCategory.Real || request.category == FriendCategory.Facebook)
        {
            // フレンド依頼
            if (request.IsReceived(userModel))
            {
                status = FriendStatus.FriendRequestReceived;
            }
            else
            {
                status = FriendStatus.FriendRequestSent;
            }
        }
        else
        {
            // つぐとも依頼
            if (request.status == FriendRequestModel.Status.sent)
            {
                status = FriendStatus.TugutomoRequestSent;
            }
            else if (request.status == FriendRequestModel.Status.received)
            {
                status = FriendStatus.TugutomoRequestReceived;
            }
        }
        SwitchingView(status, isHome);
    }

    /// <summary>
    /// フレンド情報を受け取って表示を設定します
    /// </summary>
    /// <param name="player">プレイヤー情報</param>
    /// <param name="friend">フレンド情報</param>
    /// <param name="isHome">ホーム画面であるか</param>
    /// <param name="isBlock">ブロック中であるか</param>
    public void ReceiveFriendSettings(PlayerModel player, FriendModel friend, bool isHome = true, bool isBlock = false)
    {
        playerModel = player;
        friendModel = friend;
        FriendStatus status = FriendStatus.Others;
        // Categories not listed here leave the status at Others.
        switch (friend.category)
        {
            case FriendCategory.Bookmark:
                status = FriendStatus.Bookmark;
                break;
            case FriendCategory.Game:
                status = FriendStatus.Tugutomo;
                break;
            case FriendCategory.Real:
            case FriendCategory.Facebook:
                status = FriendStatus.Friend;
                break;
        }

        // Applied after the category switch, so a blocked entry of any category shows only the
        // block-release button.
        if (isBlock) status = FriendStatus.Block;

        SwitchingView(status, isHome);
    }

    /// <summary>
    /// 状況別表示の切り替え
    /// </summary>
    /// <param name="status">ステータス種別</param>
    /// <param name="isHome">ホーム画面であるか</param>
    private void SwitchingView(FriendStatus status, bool isHome)
    {
        // Avatar, rank, name and access time are filled for every status, both on and off the home
        // screen.
        SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(playerModel.thumbnail, thumbnailObj);
        
        // ファミリーランク
        if (playerModel.MstRank != null)
        {
            familyRankLabel.text = playerModel.MstRank.name;
        }

        // 名前
        userNameLabel.text = playerModel.Nickname;

        // 最終アクセス時間
        double interval = GameTime.Now.ToUnixTimeSeconds() - playerModel.lastAccessedAt.ToUnixTimeSeconds();
        lastAccessedAtLabel.text = GameTimeHelper.GetAboutTimeText((int)interval);

        // ホーム画面でなければ条件付き表示
        if (!isHome)
        {
            buttonContents.SetActive(false);
            if (status == FriendStatus.FriendRequestSent || status == FriendStatus.FriendRequestReceived)
            {
                // 依頼中はコミュニティボタンを非表示
                goToOtherButton.gameObject.SetActive(false);
            }
            return;
        }

        buttonContents.SetActive(true);

        // ボタンを非表示
        deleteButton.gameObject.SetActive(false);
        offerButton.gameObject.SetActive(false);
        acceptButton.gameObject.SetActive(false);
        acceptRealButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(false);
        cancelBlockButton.gameObject.SetActive(false);
        goToOtherButton.gameObject.SetActive(false);

        // 状況別ボタン表示設定
        switch (status)
        {
            // Settled relations share the delete and profile buttons.
            case FriendStatus.Friend:
            case FriendStatus.Tugutomo:
            case FriendStatus.Bookmark:
                deleteButton.gameObject.SetActive(true);
                goToOtherButton.gameObject.SetActive(true);
                break;
            case FriendStatus.FriendRequestSent:
                cancelButton.gameObject.SetActive(true);
                break;
            // A received Real or Facebook request uses acceptRealButton rather than acceptButton
            // and gets no profile button, unlike a received Tugutomo request.
            case FriendStatus.FriendRequestReceived:
                acceptRealButton.gameObject.SetActive(true);
                break;
            case FriendStatus.TugutomoRequestSent:
                cancelButton.gameObject.SetActive(true);
                goToOtherButton.gameObject.SetActive(true);
                break;
            case FriendStatus.TugutomoRequestReceived:
                acceptButton.gameObject.SetActive(true);
                goToOtherButton.gameObject.SetActive(true);
                break;
            case FriendStatus.Relative:
                offerButton.gameObject.SetActive(true);
                goToOtherButton.gameObject.SetActive(true);
                break;
            case FriendStatus.Others:
                // 何もしない
                break;
            case FriendStatus.Block:
                cancelBlockButton.gameObject.SetActive(true);
                break;
        }
    }

    // ----------------------------------------------
    // ボタン処理

    /// <summary>
    /// プロフィールへ 押下時
    /// </summary>
    public void OnGotoOtherButton()
    {
        // Passes the stored player's id.Value to the owner.
        onGotoOther?.Invoke(playerModel.id.Value);
    }

    /// <summary>
    /// 削除ボタン 押下時
    /// </summary>
    public void OnDeleteButton()
    {
        string message = Localization.Format("FriendList.ConfirmDelete");
        // The dialog is generated first and its onOK is assigned afterwards. onDelete fires only
        // when OK is chosen, so dismissing the dialog sends nothing.
        CommonIconConfirmDialog dialog = CommonIconConfirmDialog.Generate("DustBoxIcon",
                                                                          new Rect(0, 0, 140, 140),
                                                                          message);
        
        dialog.onOK = delegate (ConfirmDialog d)
        {
            onDelete?.Invoke(playerModel, friendModel);
        };
    }

    /// <summary>
    /// オファーボタン 押下時
    /// </summary>
    public void OnOfferButton()
    {
        // Always offers FriendCategory.Game, whatever the stored request or friend is.
        onOffer?.Invoke(playerModel, FriendCategory.Game);
    }

    /// <summary>
    /// 承認ボタン 押下時
    /// </summary>
    public void OnAcceptButton()
    {
        string message = Localization.Format("FriendList.ConfirmAccept");
        CommonIconConfirmDialog dialog = CommonIconConfirmDialog.Generate("FriendDemandAcceptIcon",
                                                                          new Rect(0, 0, 140, 140),
                                                                          message);
        
        // As with delete, onAccept runs only from the dialog's OK handler.
        dialog.onOK = delegate (ConfirmDialog d)
        {
            onAccept?.Invoke(playerModel, requestModel);
        };
    }

    /// <summary>
    /// 取り消しボタン 押下時
    /// </summary>
    public void OnCancelButton()
    {
        // Unlike delete and accept, this fires immediately with no confirmation.
        onCancel?.Invoke(playerModel, requestModel);
    }

    /// <summary>
    /// ブロック解除ボタン 押下時
    /// </summary>
    public void OnCancelBlockButton()
    {
        // Fires immediately with the stored friendModel and no confirmation.
        onCancelBlock?.Invoke(playerModel, friendModel);
    }

}
