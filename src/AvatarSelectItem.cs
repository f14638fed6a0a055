/*
 * List entry for one avatar, showing its name, age, gender icon, an optional count and a rendered
 * avatar, with a selection highlight and a tap callback. Initialize picks the plain or proposal
 * prefab and passes it to InitializeCommon, which fills the labels and builds the avatar. OnTap
 * forwards taps to whatever handler the caller put in onTap.
 */
using UnityEngine;

public class AvatarSelectItem : MonoBehaviour
{
    // アバターの表示で他の表示より優先度を高くする値
    private const int avatarDepth = 310;

    [SerializeField]
    private GameObject CountObj;
    [SerializeField]
    private UILabel CountLabel;
	[SerializeField]
    private UILabel avatarNameLabel;
	[SerializeField]
    private UILabel avatarAgeLabel;
	[SerializeField]
    private GameObject avatarMaleIcon;
	[SerializeField]
    private GameObject avatarFemaleIcon;
	[SerializeField]
    private Prefab uiAvatarPlanePrefab;
	[SerializeField]
    private Prefab uiAvatarProposalPrefab;
    [SerializeField]
    private GameObject uiAvatarPos;
    [SerializeField]
    private GameObject selectSpriteObj;
    [SerializeField]
    private UISlider workSpeedSlider;
	[SerializeField]
	private UIButton button;
	
	public UIButton ItemButton
	{
		get
		{
			return button;
		}
	}
	
	public bool IsSelect
	{
		get
		{
			return selectFlag;
		}
	}
    /// <summary>
    /// Looks up the UIButton on this GameObject on each access instead of using the button field.
    /// </summary>
    public bool IsDisable
    {
        get
        {
			return GetComponent<UIButton>().enabled;
        }
        set
        {
			GetComponent<UIButton>().enabled = value;
        }
    }

    public AvatarModel avatar;

    private bool selectFlag;
    public System.Action<AvatarSelectItem> onTap;

    public void Initialize(AvatarModel avatarModel, DisplayNumType numType, bool useProposal, AnimationStatus? animStatus=null, bool forceAdultFlg=false)
    {
		// useProposal picks the proposal prefab. InitializeCommon then also passes the sent
		// proposals to the avatar, or null when useProposal is false.
		Prefab uiAvatarPrefab = !useProposal ? uiAvatarPlanePrefab : uiAvatarProposalPrefab;
		
		InitializeCommon(avatarModel, numType, uiAvatarPrefab, useProposal, animStatus, forceAdultFlg);
    }


    private void InitializeCommon(AvatarModel avatarModel, DisplayNumType numType, Prefab uiAvatarPrefab, bool useProposal, AnimationStatus? animStatus, bool forceAdultFlg)
    {
        // avatar must be set first, because SetCountLabel reads it for the vitality count.
        avatar = avatarModel;

        SetCountLabel(numType);

        avatarNameLabel.text = avatarModel.name;
		
		// The age is followed by a localized suffix.
		avatarAgeLabel.text = avatarModel.Age + Localization.Get("AvatarSelectWindow.Age");
		
		// Any gender other than Male shows the female icon.
		if(avatarModel.gender == AvatarModel.Gender.Male)
		{
			avatarMaleIcon.SetActive(true);
			avatarFemaleIcon.SetActive(false);
		}
		else
		{	
			avatarMaleIcon.SetActive(false);
			avatarFemaleIcon.SetActive(true);
		}
		
		var uiAvatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
		var uiAvatar = uiAvatarObj.GetComponent<UIAvatar>();
		
		var proposals = !useProposal ? null : SingletonBehaviour<GameController>.Instance.Proposals.Sent;
        uiAvatar.ReceiveSetting(avatar, proposals, false, animStatus, forceAdultFlg);
	}

    public void OnTap()
    {
        if (onTap != null)
            onTap(this);
    }

    public void Select(bool onOff)
    {
        // selectFlag backs IsSelect, and the sprite shows the highlight.
        selectFlag = onOff;

		selectSpriteObj.SetActive(onOff);
    }

    private void SetCountLabel(DisplayNumType numType)
    {

        // None hides the count and Vitality shows the avatar's available workload. Any other value
        // only logs and leaves the count as it is.
        switch (numType)
        {
            case DisplayNumType.None:
                CountObj.SetActive(false);
                break;
            case DisplayNumType.Vitality:
                CountLabel.text = avatar.AvailableWorkload().ToString();
                break;
            default:
                Debug.Log("Error");
                break;
        }
    }

    public void SetWorkSpeedSlider()
    {
        // Does nothing if no slider is assigned. Otherwise it reads avatar, so it must be called
        // after Initialize.
        if (workSpeedSlider == null) return;

        workSpeedSlider.gameObject.SetActive(true);

        workSpeedSlider.value = avatar.ability.WorkEfficiency;
    }
}
