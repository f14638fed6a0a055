/*
 * Fills in one row of the working-avatar list. It has two Initialize overloads, one for the
 * requester and one for a helper. Both place a walking avatar, then set user, name and age labels
 * and the gender, head and ob icons. The requester overload sets a self or friend icon. The helper
 * overload instead sets an MVP or contribution icon from the trophy. A tap reports the row's
 * stored index through the callback given to Initialize.
 */
using UnityEngine;

/// <summary>
/// 働きアバター一覧にある働きアバター表示の個々の情報を生成及び保持するクラス
/// </summary>
public class CollaboratorAvatarListItem : MonoBehaviour
{
    /// <summary>
    /// アバターのDepth値
    /// </summary>
    private const int avatarDepth = 310;

    [SerializeField]
    UILabel userLabel;

    [SerializeField]
    UILabel nameLabel;

    [SerializeField]
    UILabel ageLabel;

    [SerializeField]
    GameObject maleIcon;

    [SerializeField]
    GameObject femaleIcon;

    [SerializeField]
    UITable nameBase;

    [SerializeField]
    GameObject headIconObj;

    [SerializeField]
    GameObject obIconObj;

    [SerializeField]
    GameObject selfIconObj;

    [SerializeField]
    GameObject friendIconObj;

    [SerializeField]
    GameObject mvpIconObj;

    [SerializeField]
    GameObject contributionIconObj;

    [SerializeField]
    GameObject avatorPos;

    BusinessRequestModel requestModel;

    BusinessRequestHelperModel requestHelperModel;

    /// <summary>
    /// Row position returned through OnTapped; it stays -1 until Initialize runs.
    /// </summary>
    int index = -1;

    /// <summary>
    /// Set last in each Initialize, so taps before then do nothing.
    /// </summary>
    System.Action<int> OnTapped;

    /// <summary>
    /// 依頼主の場合.
    /// </summary>
    /// <param name="windowUserId">ウィンドウユーザーID</param>
    /// <param name="num">Number.</param>
    /// <param name="rm">Rm.</param>
    /// <param name="onTapped">On tapped.</param>
    public void Initialize(int windowUserId, int num, BusinessRequestModel rm, System.Action<int> onTapped)
    {
        this.requestModel = rm;
        this.index = num;

        // The avatar is placed under avatorPos at depth 310, centred, and starts with the walk
        // animation.
        NGUIAvatarControl avatorObj = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(requestModel.Avatar, avatorPos, avatarDepth, false);
        avatorObj.transform.localPosition = Vector3.zero;
        avatorObj.AnimationChange(AnimationStatus.Walk, "GoTrain");

        userLabel.text = rm.userName + Localization.Get("User.NickName");
        nameLabel.text = rm.Avatar.name;
        // When obFlg is set, the real age is hidden and ?? goes through the same age text.
        ageLabel.text = !rm.obFlg ? Localization.Format("Common.Avatar.AgeText", rm.Avatar.Age) : Localization.Format("Common.Avatar.AgeText", "??");
        if (rm.Avatar.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        // obFlg takes precedence: the head icon is hidden even if the avatar is the head, and only
        // the ob icon shows.
        if (rm.obFlg == true)
        {
            headIconObj.SetActive(false);
            obIconObj.SetActive(rm.obFlg);
        }
        else
        {
            headIconObj.SetActive(rm.Avatar.IsHead);
            obIconObj.SetActive(false);
        }
        // The requester row gets the self icon if it belongs to the current player and the friend
        // icon otherwise; trophy icons are always off here.
        if (rm.userId == SingletonBehaviour<GameController>.Instance.User.id.Value)
        {
            selfIconObj.SetActive(true);
            friendIconObj.SetActive(false);
            mvpIconObj.SetActive(false);
            contributionIconObj.SetActive(false);
        }
        else
        {
            selfIconObj.SetActive(false);
            friendIconObj.SetActive(true);
            mvpIconObj.SetActive(false);
            contributionIconObj.SetActive(false);
        }
        nameBase.Reposition();

        OnTapped = onTapped;
    }

    /// <summary>
    /// 依頼主以外の場合.
    /// </summary>
    /// <param name="windowUserId">ウィンドウユーザーID</param>
    /// <param name="num">Number.</param>
    /// <param name="rhm">Rhm.</param>
    /// <param name="onTapped">On tapped.</param>
    public void Initialize(int windowUserId, int num, BusinessRequestHelperModel rhm, System.Action<int> onTapped)
    {
        this.requestHelperModel = rhm;
        this.index = num;

        NGUIAvatarControl avatorObj = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(requestHelperModel.Avatar, avatorPos, avatarDepth, false);
        avatorObj.transform.localPosition = Vector3.zero;
        avatorObj.AnimationChange(AnimationStatus.Walk, "GoTrain");

        userLabel.text = rhm.userName + Localization.Get("User.NickName");
        nameLabel.text = rhm.Avatar.name;
        ageLabel.text = !rhm.obFlg ? Localization.Format("Common.Avatar.AgeText", rhm.Avatar.Age) : Localization.Format("Common.Avatar.AgeText", "??");
        if (rhm.Avatar.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        if (rhm.obFlg == true)
        {
            headIconObj.SetActive(false);
            obIconObj.SetActive(rhm.obFlg);
        }
        else
        {
            headIconObj.SetActive(rhm.Avatar.IsHead);
            obIconObj.SetActive(false);
        }

        // Helper rows never show the self or friend icon.
        selfIconObj.SetActive(false);
        friendIconObj.SetActive(false);

        // Gold shows the MVP icon and Silver shows the contribution icon. Both switch the avatar
        // from walking to Skillful; any other trophy keeps the walk and shows neither icon.
        switch (rhm.trophy)
        {
            case BusinessRequestHelperModel.Trophy.Gold:
                mvpIconObj.SetActive(true);
                contributionIconObj.SetActive(false);
                avatorObj.AnimationChange(AnimationStatus.Skillful, null);
                break;
            case BusinessRequestHelperModel.Trophy.Silver:
                mvpIconObj.SetActive(false);
                contributionIconObj.SetActive(true);
                avatorObj.AnimationChange(AnimationStatus.Skillful, null);
                break;
            default:
                mvpIconObj.SetActive(false);
                contributionIconObj.SetActive(false);
                break;
        }
        nameBase.Reposition();

        OnTapped = onTapped;
    }

    /// <summary>
    /// タップ時に呼び出し.
    /// </summary>
    public void OnTap()
    {
        // Does nothing if no callback was given.
        if (OnTapped != null)
        {
            OnTapped(index);
        }
    }
}
