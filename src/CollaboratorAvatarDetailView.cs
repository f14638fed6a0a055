/*
 * Shows the details of one avatar from a list: owner name, avatar name, age, gender, marriage, job
 * skills and abilities. Left and right buttons step through the list with wraparound. The list,
 * the user ids and the user names are indexed together by index. UpdateView rebuilds the whole
 * screen, and the model is loaded by a coroutine that shows a loading icon until it is ready. A
 * button starts a visit to the shown avatar owner's town, but only for other users.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 撮影やあそびアバターを除くアバター詳細画面
/// </summary>
public class CollaboratorAvatarDetailView : BaseUI {
    List<AvatarModel> avatarModels;
    AvatarModel avatar;
    AvatarModel myAvatarModel;

    [SerializeField]
    Prefab uiAvatarPrefab;

    [SerializeField]
    Prefab uiAvatarAbilities;

    [SerializeField]
    Prefab uiAvatarSkills;

    /// <summary>
    /// キャラクターを配置するトランスフォーム.
    /// </summary>
    [SerializeField]
    GameObject uiAvatarPos;

    /// <summary>
    /// 能力値を配置するトランスフォーム.
    /// </summary>
    [SerializeField]
    GameObject abilitiesPos;

    /// <summary>
    /// スキルのトランスフォーム.
    /// </summary>
    [SerializeField]
    GameObject skillsPos;

    [SerializeField]
    UILabel nameLabel;

    [SerializeField]
    UILabel ageLabel;

    [SerializeField]
    UILabel playerLabel;

    [SerializeField]
    GameObject maleIcon;

    [SerializeField]
    GameObject femaleIcon;

    [SerializeField]
    GameObject iconMarried;

    [SerializeField]
    UILabel sumLabel;

    [SerializeField]
    UILabel currentLabel;

    [SerializeField]
    GameObject backGround;

    [SerializeField]
    GameObject loadingIcon;

    /// <summary>
    /// 相手の街に行くボタン.
    /// </summary>
    [SerializeField]
    UIButton goToOtherButton;

    List<int> userIds;

    List<string> userNames;

    /// <summary>
    /// Position of the shown avatar, also used to index userIds and userNames, so all three lists
    /// must stay aligned.
    /// </summary>
    int index = -1;

    /// <summary>
    /// アバターを表示する.
    /// </summary>
    /// <param name="model">アバターモデル.</param>
    /// <param name="avatars">選択されたアバターから参照できるアバターのリスト.</param>
    public void Initialize(AvatarModel model, List<AvatarModel> avatars, AvatarModel myModel, int parentUserId, List<int> userIds, List<string> userNames, int num)
    {
        avatarModels = avatars;
        avatar = model;
        myAvatarModel = myModel;

        index = num;
        this.userIds = userIds;
        this.userNames = userNames;

        UpdateView();
    }

    public override void Resume(bool animation)
    {
        base.Resume(animation);

        // 子画面から戻ってきた時のリロード処理.
        UpdateView();
    }

    /// <summary>
    /// Rebuilds everything from avatar and index. It runs on Initialize, on Resume and after each
    /// left or right move, clearing old child objects first so panels don't pile up.
    /// </summary>
    private void UpdateView()
    {
        // 名前/年齢/性別
        playerLabel.text = userNames[index] + Localization.Get("User.NickName");
        nameLabel.text = avatar.name;
        ageLabel.text = avatar.AgeToString();
        if (avatar.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }
        iconMarried.SetActive(avatar.IsMarried);

        // おくる/ぜんぶのアバター数
        sumLabel.text = "/ " + avatarModels.Count.ToString() + "人";
        // The counter is the 1-based list position, so the second of five avatars shows 2 next to
        // / 5人.
        int i = avatarModels.IndexOf(avatar);
        currentLabel.text = (i + 1).ToString();

		// The avatar model loads in a coroutine while the skills and abilities panels below are
		// built at once.
		StartCoroutine (AvatarShow ());

        // 職業スキルのセットアップ
        Util.DeleteAllChildren(skillsPos.transform);
        GameObject skillsObj = Util.InstantiateTo(skillsPos, uiAvatarSkills);
        UIAvatarSkills skills = skillsObj.GetComponent<UIAvatarSkills>();
        skills.ReceiveSettings(SingletonBehaviour<AvatarManager>.Instance.Workers, avatar);
        skills.SetView(false, false);

        // 能力値
        Util.DeleteAllChildren(abilitiesPos.transform);
        GameObject abilitiesObj = Util.InstantiateTo(abilitiesPos, uiAvatarAbilities);
        UIAvatarAbilities abilities = abilitiesObj.GetComponent<UIAvatarAbilities>();
        // myAvatarModel is passed with the shown avatar, so the abilities panel gets both.
        abilities.ReceiveSettings(avatar, true, myAvatarModel);

        // 自分以外のユーザーであれば、相手の街へ行くボタンを有効にする.
        goToOtherButton.isEnabled = userIds[index] != SingletonBehaviour<GameController>.Instance.User.id.Value && userIds[index] != IngameController.Instance.User.id.Value;
    }

    IEnumerator AvatarShow()
    {
        Util.DeleteAllChildren(uiAvatarPos.transform);
        GameObject uiAvatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
        UIAvatar uiAvatar = uiAvatarObj.GetComponent < UIAvatar>();
        uiAvatar.ReceiveSetting(avatar, null, false);
        SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingIcon, 100);
        // Polls once per frame; the loading icon copied above stays until the avatar reports
        // IsReady.
        while(!uiAvatar.IsReady){
            yield return null;
        }
        Util.DeleteAllChildren(loadingIcon.transform);
    }
    /// <summary>
    /// 画面から戻る.
    /// </summary>
    public void OnBackButton()
    {
        if (navigation != null)
        {
            navigation.Back(true);
        }
    }

    /// <summary>
    /// 選択枠を左へ移動.
    /// </summary>
    public void OnLeftButton()
    {
        // With zero or one avatar there is nothing to move to.
        if (avatarModels.Count <= 1)
        {
            return;
        }

        // 実装メモ 左に行ったら右の端に移動する(たまにIndexオーバーするJOB-4274)
        int i = avatarModels.IndexOf(avatar);
        // Wraps to the end: with three avatars, moving left from position 0 gives -1, which
        // becomes 2.
        i--;
        if (i < 0)
        {
            i = avatarModels.Count - 1;
        }

        avatar = avatarModels[i];
        index = i;
        UpdateView();
    }

    /// <summary>
    /// 選択枠を右へ移動.
    /// </summary>
    public void OnRightButton()
    {
        if (avatarModels.Count <= 1)
        {
            return;
        }

        // 実装メモ 右に行ったら左の端に移動するようにした(たまにIndexオーバーするJOB-4274)
        int i = avatarModels.IndexOf(avatar);
        i++;
        if (i >= avatarModels.Count)
        {
            i = 0;
        }
            
        avatar = avatarModels[i];
        index = i;
        UpdateView();
    }

    /// <summary>
    /// 相手の街へ行く.
    /// アバター詳細画面で相手の名前がタップされたら、相手の街に遷移する.
    /// </summary>
    public void OnGotoOtherButton()
    {
        // 来訪者申請を行う.
        AvatarModel visitingAvatarModel = SingletonBehaviour<GameController>.Instance.Avatars.FamilyHead;
        // The player's family head is the visitor, and the target is the user at the same index as
        // the shown avatar.
        IngameController.Instance.VisitFriend(visitingAvatarModel, userIds[index], NeighborModel.Permission.WithoutPoint);
    }
}
