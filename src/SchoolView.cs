/*
 * Lists the avatars that attend or may attend the school and opens a detail view for the chosen
 * one. Opening first reloads received proposals, then runs the avatar event check, then rebuilds
 * the grid, so proposals are loaded before ContentsSet filters them per avatar. Selecting an
 * avatar creates a SchoolSelectView only when none is held, pushes it onto navigation and relays
 * its go-to-school and forced-graduation callbacks outward. When that view closes, the grid is
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SchoolView : BaseUI {
    [SerializeField]
    private GameObject loadingIcon;
    [SerializeField]
    private GameObject schoolItemPrefab;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private UIScrollView scrollView;
    private SchoolFacility facility;
    private AvatarCollection avatars;
    private List<ProposalModel> received;
    /// <summary>
    /// Relayed unchanged from the select view to whoever set it.
    /// </summary>
    public Action<SchoolWindow, AvatarModel, Skill.Type> onGoSchool;
    public Action<Student, int, Action<int, Vector3>> onForceGraduate;

    private List<SchoolAvatarItem> avatarItem = new List<SchoolAvatarItem>();
    private List<AvatarModel> schoolAvatarList;
    private SchoolSelectView selectView;

    /// <summary>
    /// Must be called before Open, since the list filtering reads facility.
    /// </summary>
    public void Initialize(SchoolFacility facility) {
        this.facility = facility;
    }

    public override void Open(bool animation) {
        base.Open(animation);
        DialogRefresh(() => {
            OpenProccess();
        });
    }

    private void OpenProccess() {
        SingletonBehaviour<AvatarEventChecker>.Instance.CheckAllEvent(false, true, () => {
            UpdateView();
        });
    }

    private void DialogRefresh(Action onSuccess = null) {
        // The worker collection is captured before the proposal reload, and ContentsSet later
        // filters it.
        avatars = SingletonBehaviour<AvatarManager>.Instance.Workers;
        SingletonBehaviour<AvatarEventChecker>.Instance.ReloadProposal(c => {
            // Skips the update if this view was destroyed before the reload returned.
            if (this != null) {
                received = c.Received;
                if (onSuccess != null) {
                    onSuccess();
                }
            }
        });
    }

    private void UpdateView() {
        // Clears the old items so a rebuild after the select view closes does not duplicate them.
        Util.DeleteAllChildren(grid.transform);
        ContentsSet();
    }

    private void ContentsSet() {
        // Keeps avatars already in the facility plus those that are schoolable and available; the
        // list is then sorted by birthday and the head is moved to the front.
        schoolAvatarList = avatars.FindAll(m => facility.Avatars.Exists(c => c.Id == m.id) || (m.Schoolable && m.IsAvailable));
        AvatarCollection.SortBirthday(schoolAvatarList, true);
        AvatarCollection.HeadToFirst(schoolAvatarList);

        foreach (AvatarModel avatar in schoolAvatarList) {
            GameObject item = Util.InstantiateTo(grid.gameObject, schoolItemPrefab);
            SchoolAvatarItem userInterface = item.GetComponent<SchoolAvatarItem>();
            // Each item gets only the proposals addressed to its own avatar.
            List<ProposalModel> singleReceived = received.FindAll(p => p.toAvatarId == avatar.id);

            userInterface.Initialize(avatar, singleReceived);
            userInterface.onSelect = OnSelect;
            avatarItem.Add(userInterface);
        }

        // Forces the grid to lay out the new children now, before the scroll view is reset to
        // them.
        grid.repositionNow = true;
        grid.Reposition();
        scrollView.ResetPosition();
    }

    public SchoolSelectView SelectView {
        get { return selectView; }
    }

    private void OnSelect(AvatarModel avatar) {
        // While a select view is held, further selections are ignored.
        if (selectView != null) {
            return;
        }

        selectView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SchoolSelectView>("SchoolSelectView");
        // Receives the whole filtered list so the detail view can page through the same avatars.
        selectView.Initialize(facility, avatar, schoolAvatarList);
        selectView.onGoSchool = OnGoSchool;
        selectView.onForceGraduate = OnForceGraduate;
        selectView.onReturnSelectUI = OnReturnSelectUI;
        // Parented under the window's base UI before being pushed, so it appears inside that
        // window.
        navigation.BaseUI.AddChild(selectView);
        navigation.PushUI(selectView, true);
    }

    private void OnGoSchool(SchoolWindow window, AvatarModel avatar, Skill.Type skillType) {
        if (onGoSchool != null) {
            onGoSchool(window, avatar, skillType);
        }
    }

    private void OnForceGraduate(Student student, int needCrystal, Action<int, Vector3> applyMethod) {
        if (onForceGraduate != null) {
            onForceGraduate(student, needCrystal, applyMethod);
        }
    }

    private void OnReturnSelectUI() {
        UpdateView();
    }
}
