/*
 * Shows one avatar's details and lets the user page through a list of avatars, acting on whichever
 * one is shown. Initialize (own list) or InitializeNeighbor (guest mode, using the game
 * controller's avatars) set the shared state: the current avatar, the paging list, the proposals
 * and the open type. Then UpdateView rebuilds the labels and the avatar, skills and abilities
 * panels from prefabs, and sets which menu buttons are shown and enabled. Button handlers open
 * windows, popups or events whose callbacks come back into this view. A proposal list returned by
 * the offer view replaces the stored one and is reported through onProposalConfricted on Close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AvatarDetailView : BaseUI {
    // 選択中のアバター
    private AvatarModel avatar = null;

    // 開いた状態
    private OpenType type = OpenType.AvatarList;

    // アバターを切り替えるのに使用する
    private List<AvatarModel> avatarModels = new List<AvatarModel>();

    // 求婚データを格納している
    private List<ProposalModel> proposalModels = new List<ProposalModel>();

    [Header("Basic")]
    [SerializeField]
    private UILabel nameLabel = null;
    [SerializeField]
    private UILabel ageLabel = null;
	[SerializeField]
    private GameObject maleIcon = null;
	[SerializeField]
    private GameObject femaleIcon = null;
    [SerializeField]
    private GameObject iconMarried;

    [Header("Center")]
    [SerializeField]
    private GameObject countContents = null;
    [SerializeField]
    private UILabel sumLabel = null;
    [SerializeField]
    private UILabel currentLabel = null;

    [Header("Menu")]
    [Header("Adult")]
    [SerializeField]
    private UIGrid adultButtonGrid = null; // Adult Menu
    [SerializeField]
    private UIButton retireButton = null;
    [SerializeField]
    private UIButton offerButton = null;
    [SerializeField]
    private UIButton familyButton = null; // Common Parts.
    [SerializeField]
    private UIButton changeClothesButton = null; // 見た目変更ボタン Common Parts.
    [SerializeField]
    private UIButton marriageActivityButton = null;
    [SerializeField]
    private GameObject marriageActivityCheck;
    [SerializeField]
    private UISprite marriageActivityCheckBox;

    [Header("Child")]
    [SerializeField]
    private UIGrid childButtonGrid = null; // Child Menu
    [SerializeField]
    private UIButton nameChangeButton = null;
    [SerializeField]
    private UIButton futureButton = null;
    [SerializeField]
    private UIButton changeClothesChildButton = null;

    [Header("Down")]
    [SerializeField]
    private UIButton leftButton;
    [SerializeField]
    private UIButton rightButton;
    [SerializeField]
    private UIButton backButton;

    [Header("Prefab")]
    [SerializeField]
    private Prefab uiAvatarPrefab;
    [SerializeField]
    private GameObject uiAvatarPos;
    [SerializeField]
    private Prefab uiAvatarSkillsPrefab;
    [SerializeField]
    private GameObject uiAvatarSkillsPos;
    [SerializeField]
    private Prefab uiAvatarAbilitiesPrefab;
    [SerializeField]
    private GameObject uiAvatarAbilitiesPos;
    [SerializeField, Range(0.0f, 5.0f)]
    private float avatarScale = 1.5f;

    /// <summary>
    /// Replaced on every SetProperties, so the abilities panel and the marriage-activity callback
    /// always use the newest instance.
    /// </summary>
    private AvatarDetailPanel avatarDetailPanel;
    protected UIAvatarAbilities uiAbilities;
    protected UIAvatarSkills uiSkills;

    // Callbacks
    public System.Action<AvatarDetailView, int, System.Action> refresh;
    /// <summary>
    /// Invoked from Close with the stored proposals, whether or not they changed.
    /// </summary>
    public System.Action<List<ProposalModel>> onProposalConfricted;

    /// <summary>
    /// These references make their handlers return early while they are non-null, so a second tap
    /// opens no second window or dialog.
    /// </summary>
    private RetireConfirmWindow retireConfirmWindow;
    private MarriageOfferView marriageOfferView;
    private FamilyListWindow familyListWindow;
    private ConfirmDialog nameChangeuccessConfirm;
    private ConfirmDialog nameChangeFailedConfirm;

    #region Initialization.

    public void Initialize(AvatarModel model, List<AvatarModel> avatars, List<ProposalModel> proposals) {
        // アバター一覧に表示対象が含まれていない場合
        if (!avatars.Contains(model)) {
            Debug.LogError("Error: not contains list.");
            avatars = new List<AvatarModel>();
        }

        avatar = model;
        avatarModels = avatars;
        proposalModels = proposals;
        type = OpenType.AvatarList;

        UpdateView();
    }

    // Guest Mode
    public void InitializeNeighbor(AvatarModel model) {
        avatar = model;
        // A copy of the controller's avatars, so changes to this paging list leave the shared one
        // alone; proposals start empty, so no offers appear.
        avatarModels = new List<AvatarModel>(SingletonBehaviour<GameController>.Instance.Avatars);
        proposalModels = new List<ProposalModel>();
        type = OpenType.AvatarTap;

        UpdateView();
    }

    #endregion

    // 求婚ボタン一覧のレスポンスから帰還したときに勧誘中の求婚者情報を更新する
    public override void Resume(bool animation) {
        base.Resume(animation);

        // Rebuilds everything on return, so changes made in pushed screens such as the offer view
        // show up here.
        UpdateView();
    }

    // 勧誘一覧のリフレッシュを行う勧誘中だった場合中立に戻る可能性がある
    void RefreshOffer(MarriageOfferView view, System.Action onEnd) {
        // When refresh is unset, nothing happens and onEnd is never called.
        if(refresh != null) {
            refresh(this, avatar.id.Value, () =>
            {
                // Runs after the outside refresh, giving the offer view the current avatar's
                // pending or hesitant proposals, then onEnd.
                view.ReceiveSettings(avatar, SelectOfferedModels());
                
                if(onEnd != null) {
                    onEnd();
                }
            });
        }
    }

    #region Update View.

    /// <summary>
    /// Called after every change of avatar or proposals and on Resume; both steps rebuild from the
    /// current avatar.
    /// </summary>
    protected virtual void UpdateView() {
        SetProperties();
        SetButtons();
    }

    private void SetProperties() {
        // Basic
        nameLabel.text = avatar.name;
        ageLabel.text = avatar.AgeToString();

        if (avatar.gender == AvatarModel.Gender.Male) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        }
        else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }
        iconMarried.SetActive(avatar.IsMarried);

        if(type == OpenType.AvatarList) {
            countContents.SetActive(true);
            // For example, with 5 avatars and the current one at index 2, this shows "3" and "/ 5"
            // plus the localized suffix.
            sumLabel.text = "/ " + avatarModels.Count.ToString() + Localization.Get("AvatarDetailView.PersonNumbers");
            int indexOf = avatarModels.IndexOf(avatar);
            currentLabel.text = (indexOf + 1).ToString();
        }
        else {
            countContents.SetActive(false);
        }

        // Avatar
        Util.DeleteAllChildren(uiAvatarPos.transform);
        var avatarObj = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
        avatarDetailPanel = avatarObj.GetComponent<AvatarDetailPanel>();
        var offeredModels = SelectOfferedModels();
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            // The dummy is added only to this local list (SelectOfferedModels returns a new list),
            // so proposalModels and the offer-button count stay as they are.
            offeredModels.Add(ProposalModel.CreateTutorialDummyModel(avatar));
        }

        avatarDetailPanel.Initialize(avatarScale, avatar, offeredModels);

        // Skills
        Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
        var uiSkillsObj = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
        uiSkills = uiSkillsObj.GetComponent<UIAvatarSkills>();
        uiSkills.ReceiveSettings(avatarModels, avatar);
        uiSkills.SetView(false, false);

        // Abilities
        Util.DeleteAllChildren(uiAvatarAbilitiesPos.transform);
        var uiSkillObj = Util.InstantiateTo(uiAvatarAbilitiesPos, uiAvatarAbilitiesPrefab);
        uiAbilities = uiSkillObj.GetComponent<UIAvatarAbilities>();
        uiAbilities.SelectAvatarDetail = avatarDetailPanel;
        // The second argument is false during the tutorial and true otherwise.
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            uiAbilities.ReceiveSettings(avatar, false);
        }
        else
        {
            uiAbilities.ReceiveSettings(avatar, true);
        }
        // When the abilities panel reports a powered-up avatar, its skill is copied to the current
        // avatar and to the entry with the same id in the paging list, the skills panel is
        // refreshed, and the stored record is updated.
        uiAbilities.onUpdateStatus = (AvatarModel powerUpAvatar) => 
        {
            // アバター一覧のアバスキルを更新する
            int index = avatarModels.FindIndex((AvatarModel a) => { return a.id == avatar.id; });
            avatar.skill = powerUpAvatar.skill;
            // index is -1 when the avatar is absent from the list (for example the empty fallback
            // or a chosen relative), so only the current avatar gets the skill.
            if (index >= 0) {
                avatarModels[index].skill = avatar.skill;
            }

            // If uiSkills was cleared, it is fetched again from the skills object captured by this
            // closure.
            if(uiSkills == null) {
                uiSkills = uiSkillsObj.GetComponent<UIAvatarSkills>();
            }
            uiSkills.ReceiveSettings(avatarModels, avatar);
            uiSkills.SetView(false, false);

            // 保存中データを更新
            avatar.UpdateSkillRecord();
        };
        uiAbilities.onPowerUpWindowClose = () => 
        {
            // Closing the power-up window closes the navigation's base UI instead of returning to
            // this view.
            if(navigation != null) {
                navigation.BaseUI.Close();
            }
        };
    }

    private void SetButtons() {
        // CanBeginWork decides whether the adult or the child menu grid is shown.
        bool isAdult = avatar.CanBeginWork;
        
        // Menu
        adultButtonGrid.gameObject.SetActive(isAdult);
        childButtonGrid.gameObject.SetActive(!isAdult);
		SetMarriageActivityButton();

        if(type == OpenType.AvatarList) {
            // Arrows
            leftButton.gameObject.SetActive(true);
            rightButton.gameObject.SetActive(true);
            backButton.gameObject.SetActive(true);
            // Enable
            if (isAdult) {
                retireButton.isEnabled = avatar.CanRetire;
                // The offer button is enabled only when at least one pending or hesitant proposal
                // targets this avatar.
                offerButton.isEnabled = (SelectOfferedModels().Count > 0);
                changeClothesButton.isEnabled = true;
            }
            else {
                nameChangeButton.isEnabled = true;
                futureButton.isEnabled = true;
                changeClothesChildButton.isEnabled = true;
            }
        }
        else {
            // Arrows
            leftButton.gameObject.SetActive(false);
            rightButton.gameObject.SetActive(false);
            backButton.gameObject.SetActive(false);
            // Disable
            retireButton.isEnabled = false;
            offerButton.isEnabled = false;
            changeClothesButton.isEnabled = false;
            nameChangeButton.isEnabled = false;
            futureButton.isEnabled = false;
            changeClothesChildButton.isEnabled = false;
        }

        if (!isAdult) {
            // Babies get the future button and older children the clothes button; Reposition lays
            // the grid out again after one of them is hidden.
            futureButton.gameObject.SetActive(avatar.IsBaby);
            changeClothesChildButton.gameObject.SetActive(!avatar.IsBaby);

            childButtonGrid.repositionNow = true;
            childButtonGrid.Reposition();
        }

        // チュートリアル中は操作を制限
        if (SingletonBehaviour<TutorialManager>.Instance.InTutorial)
        {
            // This runs last, so it overrides everything set above: offer is forced on even with
            // no real proposals, and an indicator is pushed on each UpdateView.
            offerButton.isEnabled = true;
            leftButton.isEnabled = false;
            rightButton.isEnabled = false;
            retireButton.isEnabled = false;
            familyButton.isEnabled = false;
            changeClothesButton.isEnabled = false;

            SingletonBehaviour<TutorialManager>.Instance.PushUIIndicator(offerButton.gameObject, Indicator.Direction.Down, new Vector3(0.0f, 30.0f, 0.0f));
        } 
    }

	/// <summary>
	/// The check mark follows avatar.marriageActivity. The button is disabled and its box greyed
	/// during the tutorial, in guest mode, or when the avatar is head, married, or
	/// UnderGainFamiliesAgeMin; otherwise it is enabled and white.
	/// </summary>
	void SetMarriageActivityButton()
    {
		if(marriageActivityCheck != null) {
			marriageActivityCheck.SetActive (avatar.marriageActivity);
		}
		if (SingletonBehaviour<TutorialManager>.Instance.InTutorial ||
            type == OpenType.AvatarTap ||
            avatar.IsHead ||
            avatar.IsMarried || 
            avatar.UnderGainFamiliesAgeMin) {
			if (marriageActivityButton != null) {
                marriageActivityButton.isEnabled = false;
				marriageActivityCheckBox.color = Color.gray;
			}
		} else {
			if (marriageActivityButton != null) {
                marriageActivityButton.isEnabled = true;
				marriageActivityCheckBox.color = Color.white;
			}
		}
	}
    #endregion

    #region Common

    public void OnBackButton() {
        if (navigation != null) { 
            // Does nothing when the view has no navigation.
            navigation.Back(true);
        }       
    }

    #endregion

    #region Update

    /// <summary>
    /// Wraps around: from index 0 it moves to the last entry, for example index 4 of 5. With zero
    /// or one avatar nothing happens. If the avatar is absent (IndexOf -1), -2 also wraps to the
    /// last entry.
    /// </summary>
    public void OnLeftButton() {
        if (avatarModels.Count <= 1) {
            return;
        }

        int leftIndex = avatarModels.IndexOf(avatar);
        leftIndex--;
        if (leftIndex < 0) {
            leftIndex = avatarModels.Count - 1;
        }
        avatar = avatarModels[leftIndex];

        UpdateView();
    }

    /// <summary>
    /// Wraps from the last index back to 0. An absent avatar (IndexOf -1) moves to index 0.
    /// </summary>
    public void OnRightButton() {
        if (avatarModels.Count <= 1) {
            return;
        }

        int rightIndex = avatarModels.IndexOf(avatar);
        rightIndex++;
        if (rightIndex >= avatarModels.Count) {
            rightIndex = 0;
        }
        avatar = avatarModels[rightIndex];

        UpdateView();        
    }

    /// <summary>
    /// Returns a new list on each call, so callers may add to it. It keeps proposals for the
    /// current avatar that are pending or hesitant; an avatar with a null id matches none.
    /// </summary>
    private List<ProposalModel> SelectOfferedModels() {        
        return proposalModels.FindAll((ProposalModel m) =>
        {
            return (m.toAvatarId == avatar.id && avatar.id != null && (m.Pending || m.Hesitant));
        });        
    }

    #endregion

    #region Button event.

    public void OnRetireButton() {
        // With three or fewer workers, only a rejection dialog appears. Otherwise workers found in
        // MayLeaveAvatarModels are removed from a copy; if fewer than 6 remain, a butler dialog
        // must be OK'd before the confirm window opens. For example, 7 workers with 2 that may
        // leave gives 5, so the dialog shows.
        if (SingletonBehaviour<AvatarManager>.Instance.Workers.Count <= 3)
        {
            string message = Localization.Get("AvatarDetailView.Retire.Reject");
            string ok = Localization.Get("AvatarDetailView.Retire.RejectOK");
            ButlerConfirmDialog.GenerateDialog(message, ok);
        }
        else
        {
            if (retireConfirmWindow != null)
            {
                return;
            }

            // Opens the confirm window for the current avatar and wires its two outcome callbacks
            // to OnRetire and OnRetireHead.
            System.Action flow = () =>
            {
                retireConfirmWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<RetireConfirmWindow>("RetireConfirmWindow");
                retireConfirmWindow.ReceiveSettings(avatar);
                retireConfirmWindow.onRetire = OnRetire;
                retireConfirmWindow.onRetireHead = OnRetireHead;
            };

            var updateList = new List<AvatarModel>(SingletonBehaviour<AvatarManager>.Instance.Workers);

            // 辞職出来る状態のアバター数を取得
            updateList.RemoveAll((AvatarModel m) =>
            {
                return SingletonBehaviour<AvatarManager>.Instance.MayLeaveAvatarModels.Contains(m);
            });

            if (updateList.Count < 6)
            {
                string message = Localization.Get("AvatarDetailView.Retire.ButlerConfirm");
                string ok = Localization.Get("AvatarDetailView.Retire.ButlerConfirmOK");
                string cancel = Localization.Get("AvatarDetailView.Retire.ButlerConfirmCancel");

                var dialog = ButlerConfirmDialog.GenerateDialog(message, ok, cancel);
                dialog.onOK = (dummy) =>
                {
                    flow();
                };
            }
            else
            {
                flow();
            }
        }
    }

    public void OnOfferButton() {
        if (marriageOfferView != null) {
            return;
        }

        // The offer view is added as a child of the navigation's base UI and then pushed; its
        // proposal results replace proposalModels and rebuild this view.
        marriageOfferView = SingletonBehaviour<UIManager>.Instance.GenerateUI<MarriageOfferView>("MarriageOfferView");
        marriageOfferView.ReceiveSettings(avatar, SelectOfferedModels());
        marriageOfferView.refresh = RefreshOffer;
        navigation.BaseUI.AddChild(marriageOfferView);
        marriageOfferView.onConfricted = (List<ProposalModel> proposals) =>
        {
            // This list is also what Close later reports through onProposalConfricted.
            proposalModels = proposals;
            UpdateView();
        };
        navigation.PushUI(marriageOfferView);
    }

    public void OnFamilyButton() {
        if (familyListWindow != null) {
            return;
        }

        familyListWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<FamilyListWindow>("FamilyListWindow");
        familyListWindow.Initialize(avatar, SingletonBehaviour<GameController>.Instance.Avatars);
        // Selection callbacks are set only in list mode; in guest mode the window opens with no
        // callbacks.
        if(type == OpenType.AvatarList) {
            // 血縁者の中でアバターを選択した時
            familyListWindow.OnAvatarSelected = (AvatarModel selectedAvatar) =>
            {
                // The relative becomes the current avatar even if it is not in avatarModels, so
                // paging then starts from an end of the list. Buttons are re-enabled before the
                // rebuild in case a parent view disabled them.
                avatar = selectedAvatar;
                CommonPartsButtonSetActive(true);
                UpdateView();
                familyListWindow.Close();
            };

            // 親の情報を参照した時
            familyListWindow.OnParentAvatarSelected = (AvatarModel selectedAvatar) =>
            {
                // The view is rebuilt for the parent, and the common buttons are disabled after
                // the rebuild so it cannot re-enable them. avatar is then restored without a
                // rebuild, so the screen shows the parent while handlers act on the original
                // avatar until the next UpdateView.
                var tempAvatar = avatar;

                avatar = selectedAvatar;
                UpdateView();
                CommonPartsButtonSetActive(false);

                avatar = tempAvatar;
                familyListWindow.Close();
            };
        }
    }

    /// <summary>
    /// Records the avatar id so the clothes screen opens on this avatar, then moves there.
    /// </summary>
    public void OnChangeClothesButton()
    {
        // 衣装画面で開くアバターを指定
        AvatarManager.Instance.ChangeClothesAvatarId = (int)avatar.id;

        // 着せ替え画面へ移動
        IngameController.Instance.MoveChangeClothes();
    }

    /// <summary>
    /// The window reports its result to OnNameChangeOK.
    /// </summary>
    public void OnNameChangeButton() {
        var window = SingletonBehaviour<UIManager>.Instance.PresentUI<NameInputWindow>("NameInputWindow");
        window.ReceiveSettings(avatar);
        window.onOK = OnNameChangeOK;
    }

    public void OnFutureButton() {
        // The id is stored when the popup opens; confirming calls OnDNAManipulate, which moves to
        // the DNA screen.
        var dnaConfirm = DNAManipulateConfirm.GeneratePopup();
        dnaConfirm.SetupView(avatar);
        dnaConfirm.onManipulate = OnDNAManipulate;
        AvatarManager.Instance.DNAManipulateAvatarId = (int)avatar.id;
    }

    public void OnMarriageActivityButton() {
		// Disabled at once to block repeat taps. If OrderGainFamiliesAgeMax holds and activity is
		// off, a comment window explains and the button stays disabled until the next refresh.
		marriageActivityButton.isEnabled = false;
		marriageActivityCheckBox.color = Color.gray;
		if (avatar.OrderGainFamiliesAgeMax && !avatar.MarriageActivity) {
			AvatarCommentWindow window = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarCommentWindow> ("AvatarCommentWindow");
			window.Initialize (avatar, Localization.Get ("AvatarDetailView.CanNotMarriageActive.AvatarMessage"), Localization.Get ("AvatarDetailView.CanNotMarriageActive.Text"));
			return;
		}
		// The UI stays locked until the toggle's callback runs; Unlock runs even if this view was
		// destroyed meanwhile.
		SingletonBehaviour<UIManager>.Instance.Lock (UIManager.LockType.Transparent);
		avatar.ToggleMarriageActivity (() => {
			SingletonBehaviour<UIManager>.Instance.Unlock ();
			// Unity's overloaded null check is true for a destroyed view, so button, check mark
			// and panel updates are skipped once the view is gone.
			if (this != null) {
				marriageActivityButton.isEnabled = true;
				marriageActivityCheckBox.color = Color.white;
				marriageActivityCheck.SetActive (avatar.MarriageActivity);
				avatarDetailPanel.UpdateLookingPartnerIcon ();
			}
		});
    }

    #endregion

    #region Transition.

    private void OnDNAManipulate() {
        // Called only through the DNA confirm popup's onManipulate.
        IngameController.Instance.MoveDNAManipulate();
    }

    void OnRetire(RetireConfirmWindow window) {
        // The finish callback is wired before StartEvent; if the view still exists, it closes the
        // confirm window and then the navigation's base UI.
        EventRetire eventRetire = SingletonBehaviour<EventManager>.Instance.Generate<EventRetire>(false, false);
        eventRetire.SetParameters(avatar);
        eventRetire.onEventFinish = () =>
        {
            if (this != null)
            {
                window.Close();
                navigation.BaseUI.Close();
            }
        };
        SingletonBehaviour<EventManager>.Instance.StartEvent();
    }

    private void OnRetireHead(RetireConfirmWindow window) {
        // Unlike OnRetire, the confirm window closes at once. The event also receives the
        // proposals and navigation, and only the base UI is closed on finish.
        window.Close();
        SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_decide");
        EventRetireHead eventRetireHead = SingletonBehaviour<EventManager>.Instance.Generate<EventRetireHead>(false, false);
        eventRetireHead.SetParameters(avatar, proposalModels, navigation);
        eventRetireHead.onEventFinish = () =>
        {
            if (this != null)
            {
                navigation.BaseUI.Close();
            }
        };
        SingletonBehaviour<EventManager>.Instance.StartEvent();
    }

    #endregion

    private void OnNameChangeOK(NameInputWindow window, string newName) {
        // Empty names are never sent. A non-empty name goes to avatar.Update; the success dialog
        // appears only while this view exists, while the failure path ignores msg and always shows
        // its dialog.
        if(newName.Length > 0) {
            avatar.Update(newName, () => { 
                if(this != null) {
                    OnNameChangeSuccess(window);
                } 
            }, (string msg) => { 
                OnNameChangeFailed(window);
            });
        } 
        else {
            // 値がない場合は確認メッセージを表示して何もしない
            ConfirmDialog dialog = ConfirmDialog.Generate(Localization.Get("AvatarDetailView.AvatarName.NoChange"), Localization.Get("AvatarDetailView.AvatarName.Confirm.Close"));
            dialog.onOK = (ConfirmDialog c) => { 
                // OK gives the window the avatar again and leaves it open.
                window.ReceiveSettings(avatar);
            };
        }
    }

    private void OnNameChangeSuccess(NameInputWindow window) {
        // Returns early while a success dialog is held; its OK closes the name window and rebuilds
        // the view with the new name.
        if (nameChangeuccessConfirm != null) {
            return;
        }

        nameChangeuccessConfirm = ConfirmDialog.Generate(Localization.Get("AvatarDetailView.AvatarName.Confirm.Success"), Localization.Get("AvatarDetailView.AvatarName.Confirm.Close"));
        nameChangeuccessConfirm.onOK = (ConfirmDialog c) => {
            window.Close();
            UpdateView();
        };
    }

    private void OnNameChangeFailed(NameInputWindow window) {
        // Its OK gives the name window the avatar again and leaves the window open.
        if (nameChangeFailedConfirm != null) {
            return;
        }

        nameChangeFailedConfirm = ConfirmDialog.Generate(Localization.Get("AvatarDetailView.AvatarName.Confirm.Failed"), Localization.Get("AvatarDetailView.AvatarName.Confirm.Close"));
        nameChangeFailedConfirm.onOK = (ConfirmDialog c) => {
            window.ReceiveSettings(avatar);
        };
    }

    /// <summary>
    /// Sets enabled on the arrows and on the clothes, marriage-activity and retire buttons only;
    /// offer, family and child-menu buttons are untouched.
    /// </summary>
    private void CommonPartsButtonSetActive(bool active) {
        leftButton.isEnabled = active;
        rightButton.isEnabled = active;
        changeClothesButton.isEnabled = active;
        marriageActivityButton.isEnabled = active;
        retireButton.isEnabled = active;
    }

    #region OnClosing callback.

    public override void Close(bool animation) {
        // 求婚情報にコンフリクトがある場合は外部に通知する
        if (onProposalConfricted != null) {
            // The report is sent before base.Close runs.
            onProposalConfricted(proposalModels);
        }

        base.Close(animation);
    }

    #endregion

    /// <summary>
    /// InitializeNeighbor sets AvatarTap; Initialize sets AvatarList.
    /// </summary>
    private enum OpenType {
        AvatarList = 0,
        AvatarTap = 1,
    }
}
