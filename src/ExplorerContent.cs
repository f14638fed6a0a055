/*
 * Staff row in the exploration window. It picks the facility action animation and tool sprite from
 * the facility category, and shows the tool icon and rare text only when the explorer uses a tool.
 * It renders the explorer's avatar, or a dummy, playing that action, with a face icon taken from
 * the same avatar control.
 */
using UnityEngine;

public class ExplorerContent : MonoBehaviour 
{
    [SerializeField]
    Prefab uiAvatarPrefab;

    [SerializeField]
    GameObject uiAvatarPos;

    [SerializeField]
    SpriteRenderer itemIcon;

    [SerializeField]
    NGUIAvatarIcon nguiAvatarIcon;

    [SerializeField]
    GameObject rareText;


    #region ToOL
    [SerializeField]
    Sprite hammer;

    [SerializeField]
    Sprite gun;

    [SerializeField]
    Sprite fishingRod;
    #endregion

    public void Initialize(FacilityModel.Explorer explorer, MstFacility facility)
    {
        // アクションの決定
        string action;
        switch (facility.category)
        {
            case FacilityCategory.Mine:
                action = "GoMine";
                if (explorer.useTool) { itemIcon.sprite = hammer; }
                break;

            case FacilityCategory.Mountain:
                action = "GoMountain";
                if (explorer.useTool) { itemIcon.sprite = gun; }
                break;

            case FacilityCategory.Sea:
                action = "GoSea";
                if (explorer.useTool) { itemIcon.sprite = fishingRod; }
                break;

            // Categories other than the three gathering ones log a warning and fall back to the
            // mine animation.
            default:
                Debug.LogWarning("FacilityCategory is not huntingType.");
                action = "GoMine";
                this.itemIcon.enabled = false;
                break;
        }

        // Icon visibility is finally decided by useTool, for every category.
        this.itemIcon.enabled = explorer.useTool;
        this.rareText.SetActive(explorer.useTool);

        //もしアバターが消えていたらダミーを表示する
        var avatar = SingletonBehaviour<AvatarManager>.Instance.FindModelByID(explorer.avatarId) == null ? AvatarModel.Dummy.Butler : explorer.Avatar;

        // サムネ
        GameObject uiAvatarInstance = Util.InstantiateTo(uiAvatarPos, uiAvatarPrefab);
        UIAvatar ui = uiAvatarInstance.GetComponent<UIAvatar>();
        ui.ReceiveSetting(avatar, null, false, null, false);
        // Plays the category's action, e.g. "GoSea" for a sea facility.
        ui.Control.AnimationChange(AnimationStatus.FacilityAction, action);

        // 顔サムネ
        nguiAvatarIcon.SetNGUIAvatar(ui.Control);
    }
}
