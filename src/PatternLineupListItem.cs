/*
 * A single row in the pattern lineup. It shows a costume pattern icon, the item name and an
 * "obtained" marker. It also turns press, drag and long-press input into the callbacks its owner
 * sets. A long press fires at most once per hold, and releasing the press re-arms it.
 */
using UnityEngine;

public class PatternLineupListItem : MonoBehaviour
{
    private const int GenderIconDepth = 400;

    [SerializeField]
    private UILabel nameLabel;
    [SerializeField]
    private GameObject patternIconPos;
    [SerializeField]
    private GameObject gotPatternIcon;

    [SerializeField]
    private Prefab patternIconPrefab;


    private InventoryCostumeItem patternIcon;
    private MstItem costumeItem;
    private bool isGot;
    private bool isLongPress;


    public System.Action<PatternLineupListItem> onLongPress;
    public System.Action onPressUp;
    public System.Action onDrag;



    public int MstItemId
    {
        get
        {
            // Returns -1 before Initialize; PatternLineupView treats a negative id as "nothing to
            // show".
            int id = -1;
            if (costumeItem != null) {
                id = costumeItem.id;
            }

            return id;
        }
    }


    public void Initialize(MstItem item, bool isGot)
    {
        costumeItem = item;
        this.isGot = isGot;

        // The item's id is used as the pattern id when looking up the costume shown in the icon.
        MstCostume mstCostume = MstCostume.FindByPatternID(costumeItem.id);

        GameObject costumeIconObject = Util.InstantiateTo(patternIconPos.gameObject, patternIconPrefab);
        patternIcon = costumeIconObject.GetComponent<InventoryCostumeItem>();
        patternIcon.Initialize(new CostumeItemModel(mstCostume.id));
        patternIcon.GenderIconDepth = GenderIconDepth; // 枠の上にアイコンがあるので、アイコン側を手前にする
        patternIcon.EnabledAmountLabel = false;

        gotPatternIcon.SetActive(this.isGot);
        nameLabel.text = costumeItem.name;
    }



    private void OnPress(bool isDown)
    {
        // Release clears the long-press flag so the next hold can fire again, then notifies the
        // owner.
        if (isDown == false)
        {
            isLongPress = false;

            if (onPressUp != null)
            {
                onPressUp();
            }
        }
    }

    private void OnDrag()
    {
        if (onDrag != null)
        {
            onDrag();
        }
    }

    /// <summary>
    /// pressedTime is not used. Repeated calls during one hold are dropped until OnPress(false)
    /// resets isLongPress.
    /// </summary>
    public void OnLongPressEvent(float pressedTime)
    {
        if (isLongPress)
        {
            return;
        }
        isLongPress = true;

        if (onLongPress != null)
        {
            onLongPress(this);
        }
    }
}
