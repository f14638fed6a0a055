/*
 * Detail screen for sending one avatar to a school to train a skill, with paging through a list of
 * candidate avatars. Initialize stores the facility, the avatar list and the selected avatar's
 * index, and Start and the prev/next handlers all go through ChangeSelectAvatar to refresh the
 * model and the view. An avatar already attending sees its current curriculum highlighted, its
 * remaining time, and disabled school buttons. Otherwise the skill buttons are enabled, and
 * picking one fills in the next curriculum's cost, duration and experience preview. Going to
 * school, forced graduation and closing are reported to the owner through the public callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SchoolSelectView : BaseUI {
    [SerializeField]
    private GameObject nguiAvatarPosition;
    [SerializeField]
    private UILabel avatarName;
    [SerializeField]
    private UILabel avatarAge;
    [SerializeField]
    private GameObject maleIcon;
    [SerializeField]
    private GameObject femaleIcon;
    [SerializeField]
    private UISlider workSpeedSlider;
    [SerializeField]
    private GameObject SchoolSelected;
    [SerializeField]
    private GameObject SchoolUnSelected;
    [SerializeField]
    private UILabel skillName;
    [SerializeField]
    private SkillStars skillStars;
    [SerializeField]
    private UILabel schoolName;
    [SerializeField]
    private UILabel money;
    [SerializeField]
    private UILabel remaintTime;
    [SerializeField]
    private UIButton goSchoolButton;
    [SerializeField]
    private UISlider expSlider;
    [SerializeField]
    private UISlider afterExpSlider;
    [SerializeField]
    private GameObject expMax;
    [SerializeField]
    private GameObject level1SliderScale;
    [SerializeField]
    private GameObject level2SliderScale;
    [SerializeField]
    private GameObject level3SliderScale;
    [SerializeField]
    private GameObject priceList;
    [SerializeField]
    private GameObject remainTimeObject;
    [SerializeField]
    private GameObject noticeReturnObject;
    [SerializeField]
    private FamilySkillCalculator familySkill;
    /// <summary>
    /// Each entry pairs a skill type with its button, label and sprites; lookups by type return the
    /// first matching entry.
    /// </summary>
    [SerializeField]
    private List<SchoolButtonContents> buttonContents = new List<SchoolButtonContents>();
    [SerializeField]
    private Prefab uiAvatarSkillsPrefab;
    [SerializeField]
    private GameObject uiAvatarSkillsPos;
    private SchoolFacility facility;
    private AvatarModel avatar;
    private List<AvatarModel> avatars;
    private int listIndex;
    /// <summary>
    /// Skill type of the last school button pressed; passed on to onGoSchool.
    /// </summary>
    private Skill.Type skillType;
    /// <summary>
    /// Holds the curriculum the avatar attends, but after a button press it holds that skill's
    /// next-level curriculum, which is null at max level.
    /// </summary>
    private MstSkillCurriculum selectedMstSkillCurriculum;

    /// <summary>
    /// The first argument is the owning school window, or null when the navigation base UI is not
    /// one.
    /// </summary>
    public Action<SchoolWindow, AvatarModel, Skill.Type> onGoSchool;

    /// <summary>
    /// Arguments are the student, the crystal cost, and an apply callback taken from the
    /// remaining-time widget.
    /// </summary>
    public Action<Student, int, Action<int, Vector3>> onForceGraduate;

    public Action onReturnSelectUI;

    public AvatarModel Avatar {
        get { return avatar; }
    }

    public void Initialize(SchoolFacility facility, AvatarModel model, List<AvatarModel> models) {
        this.facility = facility;
        UpdateAvatarModel(model, models);
    }

    private void Start() {
        ChangeSelectAvatar();
    }

    private void UpdateAvatarModel(AvatarModel model, List<AvatarModel> models) {
        avatar = model;
        avatars = models;
        // FindIndex gives -1 when the model's id is not in models; paging then starts from that
        // index.
        listIndex = avatars.FindIndex(m => m.id == model.id);

        // Rebuilt from the current workers on every avatar change, and used to feed the skill
        // stars.
        familySkill = new FamilySkillCalculator(SingletonBehaviour<AvatarManager>.Instance.Workers);
        // Set here so ChangeSelectAvatar can find the school button for an attending avatar's
        // curriculum.
        selectedMstSkillCurriculum = facility.GetMstSkillCurriculum(avatar);
    }

    /// <summary>
    /// Each branch stores the type and passes the avatar's level and points for that skill; a type
    /// outside these seven only flips the selected panel on.
    /// </summary>
    private void OnSchoolButton(SchoolButtonContents school) {
        SchoolUnSelected.SetActive(false);
        SchoolSelected.SetActive(true);

        if (school.skillType == Skill.Type.Farming) {
            skillType = Skill.Type.Farming;
            UpdateSchoolDetailContents(school, avatar.skill.FarmingLevel, avatar.skill.farmingPoint);
        } else if (school.skillType == Skill.Type.Fishing) {
            skillType = Skill.Type.Fishing;
            UpdateSchoolDetailContents(school, avatar.skill.FishingLevel, avatar.skill.fishingPoint);
        } else if (school.skillType == Skill.Type.Hunting) {
            skillType = Skill.Type.Hunting;
            UpdateSchoolDetailContents(school, avatar.skill.HuntingLevel, avatar.skill.huntingPoint);
        } else if (school.skillType == Skill.Type.Mining) {
            skillType = Skill.Type.Mining;
            UpdateSchoolDetailContents(school, avatar.skill.MiningLevel, avatar.skill.miningPoint);
        } else if (school.skillType == Skill.Type.Smithing) {
            skillType = Skill.Type.Smithing;
            UpdateSchoolDetailContents(school, avatar.skill.SmithingLevel, avatar.skill.smithingPoint);
        } else if (school.skillType == Skill.Type.Cooking) {
            skillType = Skill.Type.Cooking;
            UpdateSchoolDetailContents(school, avatar.skill.CookingLevel, avatar.skill.cookingPoint);
        } else if (school.skillType == Skill.Type.Tailoring) {
            skillType = Skill.Type.Tailoring;
            UpdateSchoolDetailContents(school, avatar.skill.TailoringLevel, avatar.skill.tailoringPoint);
        }
    }

    public void OnBack() {
        if (navigation != null) {
            navigation.Back(true);
        }
    }

    /// <summary>
    /// Notifies the owner after closing so that it can rebuild its list.
    /// </summary>
    public override void Close(bool animation) {
        base.Close(animation);
        if (onReturnSelectUI != null) {
            onReturnSelectUI();
        }
    }

    public void OnGoSchool() {
        if (onGoSchool != null) {
            // Disabled to block repeated presses until the owner calls UnlockButton.
            goSchoolButton.isEnabled = false;

            SchoolWindow window = null;
            if (navigation.BaseUI is SchoolWindow) {
                window = navigation.BaseUI as SchoolWindow;
            }
            onGoSchool(window, avatar, skillType);
        }
    }

    private void UpdateAvatarView() {
        // Restored because OnSchoolButton in ChangeSelectAvatar replaces it with the next-level
        // curriculum, while DisableSchoolButtons must highlight the curriculum actually attended.
        selectedMstSkillCurriculum = facility.GetMstSkillCurriculum(avatar);
        // Clears the previous avatar model before a new one is acquired at the same position.
        Util.DeleteAllChildren(nguiAvatarPosition.transform);
        NGUIAvatarControl nguiAvatar = SingletonBehaviour<AvatarManager>.Instance.AcquireNGUIAvatar(avatar, nguiAvatarPosition, 0);
        avatarName.text = avatar.name;
        avatarAge.text = avatar.AgeToString() + "歳";

        // Gender 0 shows the male icon; any other value shows the female icon.
        if (avatar.gender == 0) {
            maleIcon.SetActive(true);
            femaleIcon.SetActive(false);
        } else {
            maleIcon.SetActive(false);
            femaleIcon.SetActive(true);
        }

        // Avatars present in the facility show attendance progress and walk; the others get a
        // fresh skill panel and enabled buttons.
        if (facility.Avatars.Exists(c => c.ModelData == avatar)) {
            SchoolUnSelected.SetActive(false);
            SchoolSelected.SetActive(true);
            UpdateAttendProgress();
            nguiAvatar.AnimationChange(AnimationStatus.Walk, "GoSchool");
        } else {
            SchoolUnSelected.SetActive(true);
            SchoolSelected.SetActive(false);
            AnselectButtonDetailView();
            ResetSchoolButton();
        }

        // The slider shows the avatar's work efficiency directly as its value.
        workSpeedSlider.value = avatar.ability.WorkEfficiency;
    }

    private void UpdateAttendProgress() {
        DisableSchoolButtons();
        priceList.SetActive(false);
        AvatarControl avatarControl = facility.Avatars.Find(c => c.ModelData == avatar);
        Student student = (avatarControl != null) ? avatarControl.GetComponent<Student>() : null;
        // A student that is missing or already graduated gets the return notice instead of the
        // countdown.
        if ( student != null && !student.Graduated) {
            remainTimeObject.SetActive(true);
            remainTimeObject.GetComponent<RemainingTime>().Initialize(student.Counter, "卒業させますか？", "はい", "いいえ");
            // Forced graduation forwards the student, the crystal cost and the apply callback,
            // then closes the window's base UI even when no handler is set.
            remainTimeObject.GetComponent<RemainingTime>().OnCrystalUsed = (int needCrystal, Action<int, Vector3> applyMethod) => {
                if (onForceGraduate != null) {
                    onForceGraduate(student, needCrystal, applyMethod);
                }
                navigation.BaseUI.Close();
            };
            noticeReturnObject.SetActive(false);
        } else {
            remainTimeObject.SetActive(false);
            noticeReturnObject.SetActive(true);
        }
    }

    private void DisableSchoolButtons() {
        foreach (SchoolButtonContents content in buttonContents) {
            // Every button is locked while attending; only the sprites differ per button.
            content.button.isEnabled = false;

            // 学校タイプが有効の場合は、ボタンの色を変えて色を・ON・変更
            if(selectedMstSkillCurriculum.skillType == content.skillType) {
                content.disableSprite.SetActive(false);
                content.activeSprite.SetActive(true);
            } else {
                content.disableSprite.SetActive(true);
                content.activeSprite.SetActive(false);
            }
            
        }
    }

    private void ResetSchoolButton() {
        foreach (SchoolButtonContents content in buttonContents) {
            // Restores every button to clickable and unhighlighted for an avatar that is not
            // attending.
            content.button.isEnabled = true;
            content.disableSprite.SetActive(true);
            content.activeSprite.SetActive(false);
        }
    }

    private void AnselectButtonDetailView() {
        // Replaces the skill summary panel with a fresh instance showing the current workers and
        // this avatar.
        Util.DeleteAllChildren(uiAvatarSkillsPos.transform);
        GameObject uiAvatarSkills = Util.InstantiateTo(uiAvatarSkillsPos, uiAvatarSkillsPrefab);
        UIAvatarSkills userInterface = uiAvatarSkills.GetComponent<UIAvatarSkills>();
        userInterface.ReceiveSettings(SingletonBehaviour<AvatarManager>.Instance.Workers, avatar);
        userInterface.SetView(false, false);
    }


    private void UpdateSchoolDetailContents(SchoolButtonContents school, int skillLevel, int skillPoint) {
        skillName.text = Skill.GetName(school.skillType);
        // familySkill is indexed by skill type and combined with this avatar's level for the
        // stars.
        skillStars.ReceiveSettings(familySkill[school.skillType], false, skillLevel);
        schoolName.text = school.label.text;

        // Null means no next level exists for this skill at the given level, so the else branch
        // shows the maxed state.
        MstSkillCurriculum nextCurriculum = MstSkillCurriculum.FindByNextLevelCurriculum(school.skillType, skillLevel);

        priceList.SetActive(true);
        remainTimeObject.SetActive(false);
        noticeReturnObject.SetActive(false);

        if (nextCurriculum != null) {
            int maxSkillPoint = MstSkillPoint.FindMaximumLevel(school.skillType).requiredPoint;
            // Both sliders are fractions of the points required for the maximum level: with 300 of
            // 1000 points this is 0.3, and if Skill.GainedSkillPoint returns 200 for this
            // curriculum and the avatar's intelligence, afterExpSlider shows 0.5.
            expSlider.value = (float)avatar.skill.GetSkillPointInType(school.skillType) / (float)maxSkillPoint;
            afterExpSlider.value = (float)(avatar.skill.GetSkillPointInType(school.skillType) + Skill.GainedSkillPoint(nextCurriculum.gainedSkillPoint, avatar.ability.intelligence)) / (float)maxSkillPoint;
            expMax.SetActive(false);
            goSchoolButton.enabled = true;
            // Duration and money come from the next curriculum, that is, the one that attending
            // now would use.
            remaintTime.text = GameTimeHelper.GetTimeText(nextCurriculum.requiredDuration);
            money.text = nextCurriculum.requiredMoney.ToString();
        } else {
            goSchoolButton.enabled = false;
            // Assigns the placeholder to both labels in one statement.
            remaintTime.text = money.text = "---";
            expMax.SetActive(true);
        }

        UpdateSkillPointSliderScale(school.skillType);
        // Stored last, so it stays null for a maxed skill until UpdateAvatarModel or
        // UpdateAvatarView reloads it.
        selectedMstSkillCurriculum = nextCurriculum;
    }

    public void UnlockButton() {
        // Guarded because the owner may call this after the view's objects are gone.
        if (goSchoolButton != null)
        {
            goSchoolButton.isEnabled = true;
        }
    }

    public void OnPrevAvatar() {
        listIndex--;
        // Wraps around: stepping back from index 0 selects the last avatar.
        if (listIndex < 0) {
            listIndex = avatars.Count - 1;
        }
        ChangeSelectAvatar();
    }

    public void OnNextAvatar() {
        listIndex++;
        // Wraps around: stepping past the last avatar selects index 0.
        if (listIndex >= avatars.Count) {
            listIndex = 0;
        }
        ChangeSelectAvatar();
    }

    private void ChangeSelectAvatar() {
        UpdateAvatarModel(avatars[listIndex], avatars);
        // For an attending avatar, the panel is filled for its curriculum's skill before
        // UpdateAvatarView disables the buttons and shows progress.
        if (facility.Avatars.Exists(c => c.ModelData == avatar)) {
            OnSchoolButton(FindSchoolButtonContentsByType(selectedMstSkillCurriculum.skillType));
        }
        UpdateAvatarView();
    }

    public void OnFarmingButton() {
        // The seven button handlers differ only in the skill type they look up.
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Farming));
    }

    public void OnFishingButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Fishing));
    }

    public void OnHuntingButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Hunting));
    }

    public void OnMiningButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Mining));
    }

    public void OnSmithingButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Smithing));
    }

    public void OnCookingButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Cooking));
    }

    public void OnTailoringButton() {
        OnSchoolButton(FindSchoolButtonContentsByType(Skill.Type.Tailoring));
    }

    /// <summary>
    /// Returns null when no entry has the type.
    /// </summary>
    public SchoolButtonContents FindSchoolButtonContentsByType(Skill.Type type) {
        return buttonContents.Find(b => b.skillType == type);
    }

    private void UpdateSkillPointSliderScale(Skill.Type type) {
        MstSkillPoint max = MstSkillPoint.FindMaximumLevel(type);
        foreach (MstSkillPoint level in MstSkillPoint.FindBySkillType(type)) {
            // Level 3's current x is the full-width reference, and each marker goes to its share
            // of the max-level points; for x 300, a level needing 100 of 1000 points goes to x 30.
            float point = level3SliderScale.transform.localPosition.x * (float)level.requiredPoint / (float)max.requiredPoint;
            // Levels other than 1, 2 and 3 are ignored.
            if (level.level == 1) {
                level1SliderScale.transform.localPosition = new Vector3(point, level1SliderScale.transform.localPosition.y , 0);
            } else if (level.level == 2) {
                level2SliderScale.transform.localPosition = new Vector3(point, level2SliderScale.transform.localPosition.y, 0);
            } else if(level.level == 3) {
                level3SliderScale.transform.localPosition = new Vector3(point, level3SliderScale.transform.localPosition.y, 0);
            }
        }
    }
}
