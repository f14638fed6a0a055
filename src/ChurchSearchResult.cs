/*
 * Fills one result row from a shared avatar list and a position in it, and reports the row's two
 * buttons back through callbacks. The parent view subscribes to those callbacks and also reads the
 * two button properties to add them to its lock list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 検索した結果の一行分
/// </summary>
public class ChurchSearchResult : MonoBehaviour
{
    [SerializeField]
    private UIAvatarView avatarView = null;
    [SerializeField]
    private UILabel playerNameLabel = null;
    [SerializeField]
    private UILabel familyRankLabel = null;
    [SerializeField]
    private UILabel avatarNameLabel = null;
    [SerializeField]
    private UILabel ageLabel = null;
    [SerializeField]
    private GameObject maleIcon = null;
    [SerializeField]
    private GameObject femaleIcon = null;
    [SerializeField]
    private GameObject konkatuIcon = null;

    [SerializeField]
    private UIButton arrangedMarriageButton = null;
    public UIButton ArrangedMarriageButton
    {
        get
        {
            return arrangedMarriageButton;
        }
    }

    [SerializeField]
    private UIButton detailButton = null;
    public UIButton DetailButton
    {
        get
        {
            return detailButton;
        }
    }

    /// <summary>
    /// Same list instance the parent holds, so a removal made in the parent is seen here until the
    /// row is rebuilt.
    /// </summary>
    private List<AvatarModel> avatarModels;
    private int index;
    public Action<AvatarModel> onArrangedMarriage;
    public Action<AvatarModel[], int> onDetailButton;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="avatars"></param>
    /// <param name="i"></param>
    public void Initialize(List<AvatarModel> avatars, int i)
    {
        avatarModels = avatars;
        index = i;
        AvatarModel avatarModel = avatars[index];
        // Without an id, the avatar view is left uninitialised, while the labels below are still
        // filled.
        if (avatarModel.id != null)
        {
            avatarView.Initialize(avatarModels[index], false, AnimationStatus.Idle, false);
        }

        /// ニックネーム
        playerNameLabel.text = "-";
        /// 家柄
        familyRankLabel.text = "-";

        // With no owning user, the nickname and rank labels keep "-"; a user without a rank keeps
        // "-" only in the rank label.
        if (avatarModel.user != null)
        {
            PlayerModel userModel = avatarModel.user;
            playerNameLabel.text = userModel.Nickname;
            MstRank rank = userModel.MstRank;
            if (rank != null)
            {
                familyRankLabel.text = rank.name;
            }
        }

        avatarNameLabel.text = avatarModel.name;

        ageLabel.text = avatarModel.AgeToString() + "歳";
        if (avatarModel.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        konkatuIcon.SetActive(avatarModel.MarriageActivity);
    }

    public bool IsReady
    {
        get
        {
            return avatarView.IsReady;
        }
    }
    #region Event

    /// <summary>
    /// 詳細ボタンを押したらコールバックする
    /// </summary>
    public void OnDetailButton()
    {
        if (onDetailButton != null)
        {
            // Sends an array copy of the whole list with this row's index, so the detail view can
            // page through every result.
            onDetailButton(avatarModels.ToArray(), index);
        }
    }

    /// <summary>
    /// 結婚するボタンを押したらコールバックする
    /// </summary>
    public void OnArrangedMarriageButton()
    {
        if (onArrangedMarriage != null)
        {
            // Reads the avatar at the time of the press, from the shared list at the stored index.
            onArrangedMarriage(avatarModels[index]);
        }
    }

    #endregion
}
