/*
 * Screen for choosing the next head. The left side shows the current head's portrait, age, name
 * and gender. The right side is a grid with one InheritAvatarItem per inheritable avatar.
 * ReceiveSettings stores the inputs and builds both sides, so it must be called before any button
 * is used. Choosing an avatar, from its row or from the detail view opened from it, shows a
 * confirmation dialog, and only its OK raises onInherit with the chosen avatar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class InheritSelectView : BaseUI
{

    //現在のアバター
    AvatarModel currentHead;
    SimpleDetailView simpleDetailView;

    List<AvatarModel> inheritables = new List<AvatarModel>();
    List<ProposalModel> proposals = new List<ProposalModel>();

    [SerializeField]
    UIGrid grid;
    [SerializeField]
    UIScrollView scrollView;

    [SerializeField]
    Prefab uiAvatarPrefab;
    [SerializeField]
    GameObject uiAvatarPos;

    [SerializeField]
    UILabel avatarAgeLabel;
    [SerializeField]
    UILabel avatarNameLabel;

    [SerializeField]
    GameObject avatarMaleIcon;
    [SerializeField]
    GameObject avatarFemaleIcon;

    [SerializeField]
    GameObject InheritAvatarItemPrefab;

    [SerializeField]
    float avatarScale = 1.5f;

	[SerializeField]
	private GameObject backButton;
	
	public System.Action<AvatarModel> onInherit;

	/// <summary>
	/// When disableBack is true the back button is hidden; by default it is shown.
	/// </summary>
	public void ReceiveSettings( AvatarModel avatarModel, List<AvatarModel> inheritableModels, List<ProposalModel> proposalModels, bool disableBack = false )
    {
		currentHead = avatarModel;
		inheritables = inheritableModels;
		proposals = proposalModels;
		backButton.SetActive(!disableBack);
		
        //改めてコンテンツセット
        LeftContentsSet();
        RightContentsSet();
	}
	
    void LeftContentsSet()
    {
        //アバター詳細
        //アバター
        Util.DeleteAllChildren(uiAvatarPos.transform);
        var go = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);

        AvatarPanel panel = go.GetComponent<AvatarPanel>();
		// The head's panel gets no proposals list, unlike the candidate rows.
		panel.Initialize(avatarScale, currentHead, null, true);

        avatarAgeLabel.text = currentHead.AgeToString() + Localization.Get("InheritSelectView.Age");
        avatarNameLabel.text = currentHead.name;
        if (currentHead.gender == AvatarModel.Gender.Male)
        {
            avatarMaleIcon.SetActive(true);
            avatarFemaleIcon.SetActive(false);
        }
        else
        {
            avatarMaleIcon.SetActive(false);
            avatarFemaleIcon.SetActive(true);
        }
    }

    void RightContentsSet()
    {
        for (var i = 0; i < inheritables.Count; i++)
        {
            AvatarModel avatarModel = inheritables[i];

            // The current head is never offered as a candidate, but the loop index still advances,
            // so names keep the list position: with the head at 0, the first row is 0001_.
            if (avatarModel.IsHead){
                continue;
            }
   
            GameObject avatarInfoObj = Util.InstantiateTo(grid.gameObject, InheritAvatarItemPrefab);
            avatarInfoObj.name = i.ToString("D4") + "_" + avatarInfoObj.name;

 

            InheritAvatarItem item = avatarInfoObj.GetComponent<InheritAvatarItem>();
            item.Initialize(avatarModel, currentHead, proposals);
            item.onDetail = OnDetail;
            item.onInherit = OnInherit;
        }
        // Sets NGUI's flag to lay out the grid on its next update, then resets the scroll
        // position.
        grid.repositionNow = true;
        scrollView.ResetPosition();
    }

    public void OnBackButton()
    {
        if (navigation != null)
        {
            navigation.Back();
        }
    }

    void OnDetail(AvatarModel model)
    {
        // A second detail view is not opened while the field still holds one.
        if (simpleDetailView != null)
        {
            return;
        }
        simpleDetailView = SingletonBehaviour<UIManager>.Instance.GenerateUI<SimpleDetailView>("SimpleDetailView");
        simpleDetailView.Initialize(model, inheritables, proposals);
        simpleDetailView.SetButtonLabel(Localization.Get("InheritDetailView.Button"));
        // Deciding in the detail view goes through the same confirmation as the row's inherit
        // button.
        simpleDetailView.onDecide = OnInherit;


        navigation.BaseUI.AddChild(simpleDetailView);
        navigation.PushUI(simpleDetailView, true);
    }


    void OnInherit(AvatarModel model)
    {
        //確認パネル
        var comfirmMessage = Localization.Get("InheritSelectView.Comfirm");
        var okMessage = Localization.Get("inheritselectview.ComfirmOk");
        var cancelMessage = Localization.Get("inheritselectview.ComfirmCancel");


        ConfirmDialog confirm = ConfirmDialog.Generate(comfirmMessage, okMessage, cancelMessage);
        // Cancel has no handler, so declining changes nothing.
        confirm.onOK = delegate(ConfirmDialog d)
        {
            OnInheritOK(model);
        };
    }


    /// <summary>
    /// Nothing happens when no onInherit listener is set.
    /// </summary>
    void OnInheritOK(AvatarModel newHead)
    {
		if (onInherit != null)
		{
			onInherit(newHead);
		}
    }




}
