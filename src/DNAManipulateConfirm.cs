/*
 * Popup confirming a DNA change for one avatar: GeneratePopup presents it, SetupView shows the
 * avatar, and OnManipulate closes it before calling onManipulate if set.
 */
using System;
using UnityEngine;

public class DNAManipulateConfirm : WindowUI
{
    [SerializeField]
    private UIAvatarView avatarView;

    public AvatarModel avatarModel;

    public Action onManipulate = null;

    public static DNAManipulateConfirm GeneratePopup()
    {
        return UIManager.Instance.PresentUI<DNAManipulateConfirm>("DNAManipulateConfirm");
    }

    public void SetupView(AvatarModel model)
    {
        avatarView.Initialize(model);
    }

    public void OnManipulate()
    {
        Close();
        if (onManipulate != null) {
            onManipulate();
        }
    }
}
