/*
 * Shows the retire cut-in for one avatar, with the force flag choosing which of two title images
 * is visible.
 */
using UnityEngine;

public class CutinRetireWindow:CutinAvatarWindow   {
    [SerializeField]
    private GameObject titleTextImg;

    [SerializeField]
    private GameObject titleTextImgForce;


    public void ReceiveSettings(bool force, AvatarModel first)
    {

        Initialize(CutinType.Retire, first);
        titleTextImg.SetActive(!force);
        titleTextImgForce.SetActive(force);
    }

}
