/*
 * Makes one recipe entry of the choose dialog an NGUI drag-drop item that the player drags onto
 * farm slots. Initialize must run first: it resolves the consumed item from the recipe's first
 * ingredient and greys the entry when the workers lack the skill. During a drag, FingerGestures
 * messages move the widget with the finger and try to utilize each hovered plow field or stock
 * slot with the recipe and avatar. Results go back to the owning dialog through the OnDragStart,
 * OnDragReset, OnRelease, OnSelected and OnFieldDrop callbacks.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// アイテム選択コンテンツ
/// </summary>
public class ItemChooseContent : UIDragDropItem
{
    private UtilityFacility facility;
    private MstItemRecipe recipe;
    private AvatarModel avatar;
    private ItemModel item;
    /// <summary>
    /// Set when a drag begins and cleared on reset or forced release; OnFingerGestureDrag ignores
    /// every gesture while it is false.
    /// </summary>
    private bool isDraged;
    /// <summary>
    /// Latches true once the drag passes over the plow field this entry was opened for; after that
    /// any hovered plow field is utilized, and only ForceRelease clears it.
    /// </summary>
    private bool isUtilizeActive = false;
    private bool isSkillful;
    private UIPanel parentMainPanel;
    protected Vector3 startLocalPos;

    [SerializeField]
    private InventoryItem inventory;

    [SerializeField]
    private ItemChooseRemainNumber remainNumber;

    [SerializeField]
    private GameObject amountLabel;

    [SerializeField]
    private GameObject recognizer;

    [SerializeField]
    private UIDragDropAnimation dragdropAnimation;

    /// <summary>
    /// フィールド にドロップされた際に呼ばれる
    /// </summary>
    public System.Action<ItemChooseContent> OnFieldDrop;

    /// <summary>
    /// ドラッグ開始時に呼ばれる
    /// </summary>
    public System.Action<ItemChooseContent> OnDragStart;

    /// <summary>
    /// ドラッグリセット時に呼ばれる
    /// </summary>
    public System.Action<ItemChooseContent> OnDragReset;

    /// <summary>
    /// リリース時に呼ばれる
    /// </summary>
    public System.Action<ItemChooseContent> OnRelease;

    /// <summary>
    /// 選択時に呼ばれる
    /// </summary>
    public System.Action<ItemChooseContent> OnSelected;

    /// <summary>
    /// 初期化
    /// </summary>
    /// <param name="facility">施設</param>
    /// <param name="recipe">レシピ</param>
    /// <param name="avatar">割り当ての初期値となるアバター</param>
    public void Initialize(UtilityFacility facility, MstItemRecipe recipe, AvatarModel avatar, UIPanel mainPanel)
    {
        this.facility = facility;
        this.recipe = recipe; // 植えるまたは作るアイテム
        this.avatar = avatar; // 割り当てるアバター
        this.parentMainPanel = mainPanel;

        //消費アイテムの情報更新
        int itemMstId = recipe.ingredients[0].mstItemId;
        // The first ingredient is the item whose stock this entry shows and consumes, so a recipe
        // needs at least one ingredient here.
        this.item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(itemMstId);

        this.inventory.Initialize(this.item);

        remainNumber.gameObject.SetActive(false);
        recognizer.SetActive(false);
        dragdropAnimation.enabled = false;

        // Skill is checked against the whole worker list, not just the passed avatar; an unskilled
        // entry is only tinted and can still be dragged.
        this.isSkillful = recipe.isSkillOk(SingletonBehaviour<AvatarManager>.Instance.Workers);
        if (!this.isSkillful)
        {
            this.inventory.SetColor(Color.gray);
        }
    }

    /// <summary>
    /// Replaces the base start so that startLocalPos is recorded and isDraged set; the button, or
    /// else the collider, is disabled and the widget is moved under the drag root for the length of
    /// the drag.
    /// </summary>
    protected override void OnDragDropStart()
    {
        if (!draggedItems.Contains(this))
        {
            draggedItems.Add(this);
        }

        if (mButton != null)
        {
            mButton.isEnabled = false;
        }
        else if (mCollider != null)
        {
            mCollider.enabled = false;
        }

        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);

        if (UIDragDropRoot.root != null)
        {
            mTrans.parent = UIDragDropRoot.root;
        }

        // z is zeroed before startLocalPos is read, and that read happens after the reparenting
        // above.
        Vector3 pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;

        NGUITools.MarkParentAsChanged(gameObject);

        startLocalPos = mTrans.localPosition;
        isDraged = true;

        recognizer.SetActive(true);

        if (OnDragStart != null)
        {
            OnDragStart(this);
        }
    }
    protected override void OnDragDropMove(Vector2 delta)
    {
        base.OnDragDropMove(delta);
    }

    /// <summary>
    /// Dropping back onto the dialog's main panel counts as a cancel: the widget snaps to
    /// startLocalPos and OnDragReset fires. Any other surface, including null, fires OnRelease. The
    /// base release runs in both cases.
    /// </summary>
    protected override void OnDragDropRelease(GameObject surface)
    {
        if (surface != this.parentMainPanel.gameObject)
        {
            if (OnRelease != null)
            {
                OnRelease(this);
            }
        }
        else
        {
            if (OnDragReset != null)
            {
                OnDragReset(this);
            }

            transform.localPosition = startLocalPos; // 指を離した際、元の位置に戻すようにする

            this.isDraged = false;
            recognizer.SetActive(false);
        }
        
        base.OnDragDropRelease(surface);
    }

    /// <summary>
    /// FingerGestures.CustomMessage
    /// </summary>
    public void OnFingerGestureDrag(DragGesture gesture)
    {
        if (!this.isDraged)
        {
            return;
        }

        switch (gesture.Phase)
        {
            // The Started phase only forwards OnFieldDrop; slot handling happens in Updated.
            case ContinuousGesturePhase.Started:
                //ドロップした
                OnDropToFiled();

                break;

            case ContinuousGesturePhase.Updated:

                if (gesture.Selection != null)
                {
                    OnSelection(gesture.Selection);
                }

                FingerGestures.Finger finger = gesture.Fingers[0];
                UpdatePosition(finger.Position);

                break;

            case ContinuousGesturePhase.Ended:
            case ContinuousGesturePhase.None:
            default:
                break;
        }
    }

    /// <summary>
    /// ドロップされたら呼ばれる
    /// </summary>
    public void OnDropToFiled()
    {
        if (OnFieldDrop != null)
        {
            OnFieldDrop(this);
        }
    }

    /// <summary>
    /// remainNumberのゲームオブジェクトをEnableにする
    /// </summary>
    public void ActivateRemainNumber()
    {
        // Once the remain display is active, later successful plantings skip re-initialization and
        // only refresh the counts.
        if (remainNumber.gameObject.activeSelf)
        {
            return;
        }

        // 初めてドラッグした時点で残数表示するようにする
        remainNumber.Initialize(item, avatar);
        remainNumber.gameObject.SetActive(true);
        amountLabel.gameObject.SetActive(false);
    }

    #region - Util -

    /// <summary>
    /// セレクト時に実行するメソッド
    /// </summary>
    /// <param name="go"></param>
    private void OnSelection(GameObject go)
    {
        FacilitySlot slot = null;

        // For plow fields, the hovered object itself must carry a PlowFieldFacility. Hovering
        // other fields before this entry's own field does nothing.
        if (this.facility is PlowFieldFacility)
        {
            var plowFieldFacility = go.GetComponent<PlowFieldFacility>();
            if (plowFieldFacility != null)
            {
                if (this.facility == plowFieldFacility)
                {
                    isUtilizeActive = true;
                }

                //DragDrop始めに選択されたPlowField上にあったら一応処理
                if (isUtilizeActive)
                {
                    slot = plowFieldFacility.FacilitySlot;
                }
            }
            
        }
        else if (this.facility is StockFarmFacility)
        {
            // For stock farms, the hovered object must be a StockSlot of this same facility,
            // compared by model id; a slot of another farm aborts.
            slot = go.GetComponent<StockSlot>();

            if (slot != null && this.facility.Model.id != slot.Facility.Model.id)
            {
                return;
            }
        }

        if (slot != null)
        {
            // Only slots that are waiting for input are used.
            if (slot.IsWating)
            {
                // 違うレシピを植えることはできないようにする
                if (this.facility.Model.mstFacilityId != slot.Facility.Model.mstFacilityId)
                {
                    return;
                }

                bool ret = slot.Utilize
                    (
                    this.recipe,
                    this.avatar,
                    (isOk) =>
                      {
                      }
                     );

                if (ret)
                {
                    ActivateRemainNumber();

                    // 手持ち数を減らす
                    this.inventory.UpdateAmount();
                    this.remainNumber.UpdateCount();

                    // The falling icon starts at the slot's UI position and shows the first
                    // ingredient's image with a count of one.
                    Vector3 position = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(slot.transform);
                    var product = MstItem.FindByID(this.recipe.ingredients[0].mstItemId);
                    SingletonBehaviour<IconLauncher>.Instance.CreateFallProductIcon(position, 1, product.imagePath);
                }
                else
                {
                    //違う作物をドラッグしなおして同じものに発動する
                    if (this.facility is PlowFieldFacility)
                    {
                        // On failure over a plow field, that field's choose dialog is reopened for
                        // the same avatar. If it is this entry's own field, the drag ends in place
                        // and neither OnRelease nor OnSelected fires.
                        var plowFieldFacility = go.GetComponent<PlowFieldFacility>();
                        //ItemChooseDialogを開き直し
                        plowFieldFacility.AgainOpenChooseDialog(this.avatar);

                        if (plowFieldFacility == this.facility)
                        {
                            //ドラッグしたものは強制終了する
                            ForceRelease(go);
                            return;
                        }
                    }

                    if (OnRelease != null)
                    {
                        OnRelease(this);
                    }
                }

                // Reached after a success or after a failure over another field, so the dialog
                // reacts whenever a waiting slot is hovered.
                if (OnSelected != null)
                {
                    OnSelected(this);
                }
            }
        }
    }

    /// <summary>
    /// 強制リセット　強制的にドラッグを終了させる
    /// </summary>
    /// <param name="surface"></param>
    private void ForceRelease(GameObject surface)
    {
        // Does the same as the cancel branch of OnDragDropRelease, but also corrects the drag
        // animation and clears mDragging and isUtilizeActive before the base release.
        transform.localPosition = startLocalPos; // 指を離した際、元の位置に戻すようにする

        isDraged = false;
        recognizer.SetActive(false);

        //強制リセットの場合事前にアニメーションとの上下の補正をかける
        dragdropAnimation.ForceReleaseAnimation();
        mDragging = false;
        isUtilizeActive = false;
        base.OnDragDropRelease(surface);
    }

    /// <summary>
    /// ドラッグする際、transformの座標をの更新を行う
    /// </summary>
    /// <param name="fingerPosition"></param>
    private void UpdatePosition(Vector3 fingerPosition)
    {
        transform.position = UICamera.mainCamera.ScreenToWorldPoint(fingerPosition);
    }

    #endregion
}
