/*
 * Places this marker over a facility. It projects the facility's world position through the
 * in-game camera to the screen, then back through the parent's UI camera, at z 0.
 */
using UnityEngine;

public class TransferDelayUI : BaseUI
{
    public UISpriteAnimation anim;

    [SerializeField]
    GameObject transferDelay;

    public void Initialize(FacilityBase facility)
    {
        Camera ingameCamera = IngameCamera.Instance.gameObject.GetComponent<Camera>();
        Camera uiCamera = transform.parent.GetComponent<Camera>();

        Vector3 currentVec3 = ingameCamera.WorldToScreenPoint(facility.Position);
        currentVec3 = uiCamera.ScreenToWorldPoint(currentVec3);
        currentVec3.z = 0f;
        transform.position = currentVec3;

        // Then shifted 120 units left and 120 up in local space.
        transform.localPosition += new Vector3(-120f, 120f);
    }
}
