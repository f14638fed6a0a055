/*
 * Fills one proposal row with the sender's player name, rank, avatar, age, gender, head mark and
 * friend markers. It shows either the normal or the hesitant button set. The four buttons only
 * forward the stored proposal to the matching callback set by the list owner, and a null callback
 * makes the button do nothing. During a tutorial a fixed dummy view replaces the real data, and
 * only Accept stays usable, with an indicator on it.
 */
using UnityEngine;
using System;

public class OfferAvatarItem : MonoBehaviour 
{
    ProposalModel proposal;

    [SerializeField] UIAvatarView  avatarView;
    [SerializeField] UILabel       familyRankLabel;
    [SerializeField] UILabel       userNameLabel;
    [SerializeField] UILabel       avatarNameLabel;
    [SerializeField] UILabel       ageLabel;
    [SerializeField] GameObject    maleIcon;
    [SerializeField] GameObject    femaleIcon;
    [SerializeField] GameObject    headIcon;
    [SerializeField] GameObject    doubleFriendObj;
    [SerializeField] GameObject    friendObj;
    [SerializeField] UILabel       friendLabel;
    [SerializeField] GameObject    OfferButtons;
    [SerializeField] GameObject    AgonyButtons;
    [SerializeField] UIButton      AcceptButton;
    [SerializeField] UIButton      RefuseButton;
    [SerializeField] UIButton      AvatarDetailButton;
    [SerializeField] UIButton      BlockButton;

    public Action<ProposalModel>  onDetail;
    public Action<ProposalModel>  onAccept;
    public Action<ProposalModel>  onReject;
    public Action<ProposalModel>  onBlock;

    public void Initialize(ProposalModel proposalModel)
    {
        // Stored before the tutorial check so the buttons still forward the proposal in the dummy
        // view.
        proposal  = proposalModel;
        // Tutorial用でのNULL対策
        if (GenerateDammyViewInTutorial())
        {
            return;
        }

        var fromAvatorModel = proposalModel.fromAvatar;
        // The dash placeholders stay when the sender has no user, or the user has no rank master.
        userNameLabel.text  = "-";
        familyRankLabel.text  = "-";
        if (fromAvatorModel.user != null)
        {
            var playerModel = fromAvatorModel.user;
            userNameLabel.text    = playerModel.Nickname;
            var mstRank = playerModel.MstRank;
            if (mstRank != null)
            {
                familyRankLabel.text = mstRank.name;
            }
        }
        avatarNameLabel.text  = fromAvatorModel.name;
        ageLabel.text         = fromAvatorModel.AgeToString() + "歳";
        if (fromAvatorModel.gender == AvatarModel.Gender.Male)
        {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else
        {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }
        headIcon.SetActive(fromAvatorModel.IsHead);
        // Both friend kinds show the double marker only. One kind shows the single marker labelled
        // Real or Game, and neither hides both markers.
        if (proposalModel.isRealFriend && proposalModel.isGameFriend)
        {
            doubleFriendObj.SetActive(true);
            friendObj.SetActive(false);
        }
        else if (proposalModel.isRealFriend)
        {
            doubleFriendObj.SetActive(false);
            friendObj.SetActive(true);
            friendLabel.text = Localization.Get("Friend.Real");
        }
        else if (proposalModel.isGameFriend)
        {
            doubleFriendObj.SetActive(false);
            friendObj.SetActive(true);
            friendLabel.text = Localization.Get("Friend.Game");
        }
        else
        {
            doubleFriendObj.SetActive(false);
            friendObj.SetActive(false);
        }
        avatarView.Initialize(proposal.fromAvatar, false);
        // A hesitant proposal shows AgonyButtons in place of OfferButtons.
        var hesitant    = proposal.state == ProposalModel.State.Hesitant;
        OfferButtons.SetActive(!hesitant);
        AgonyButtons.SetActive(hesitant);
    }

    bool GenerateDammyViewInTutorial()
    {
        if (!SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            return false;
        }

        // The dummy uses a fixed avatar with its fixed age rather than computed age text.
        var fromAvatar = AvatarModel.Dummy.Wataru;
        userNameLabel.text      = "イケメン家";
        familyRankLabel.text    = "庶民☆";
        avatarNameLabel.text    = fromAvatar.name;
        maleIcon.SetActive(true);
        femaleIcon.SetActive(false);
        ageLabel.text           = fromAvatar.fixedAge.ToString() + "歳";
        OfferButtons.SetActive(true);
        AgonyButtons.SetActive(false);
        avatarView.Initialize(fromAvatar, false);
        // Refuse, detail and block are disabled so the tutorial can only go forward through
        // Accept.
        RefuseButton.isEnabled          = false;
        AvatarDetailButton.isEnabled    = false;

        // The indicator points up at the Accept button, offset 30 units downward.
        SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(AcceptButton.gameObject, Indicator.Direction.Up, new Vector3(0f, -30f, 0f));
        headIcon.SetActive(true);
        doubleFriendObj.SetActive(false);
        friendObj.SetActive(false);
        BlockButton.isEnabled = false;
        // Returning true makes Initialize skip filling the real proposal data.
        return true;
    }

    public void OnDetailButton()
    {
        if (onDetail != null)
        {
            onDetail(proposal);
        }
    }

    public void OnAcceptButton()
    {
        if (onAccept != null)
        {
            onAccept(proposal);
        }
    }

    public void OnRefuseButton()
    {
        if (onReject != null)
        {
            onReject(proposal);
        }
    }

    public void OnBlockButton()
    {
        if (onBlock != null)
        {
            onBlock(proposal);
        }
    }
}
