/*
 * Runs a placeable facility on the territory grid. It keeps a FacilityModel whose grid cell and
 * facing are copied onto the transform and back, and checks territory tiles to decide whether the
 * facility can be placed. It links avatars to the facility and unlinks them, and drives tap and
 * drag animations through a FacilityAnimeController. Awake builds the animator event handler and
 * the controller, so tap, move and link calls depend on it having run. FacilityAnimeController
 * keeps the Animator disabled until a status change fires a trigger, and switches it off again
 * once the None state is entered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(Animator))]
public abstract class FacilityBase : TileObject
{
    public enum PutMode
    {
        Grid,   //グリッドに置く
        Free   //グリッドに置かない
    }
    /// <summary>
    /// Full layer path of the idle state; the controller hashes it and compares the hash with the
    /// entered state on every state change to detect the return to idle.
    /// </summary>
    public static readonly string noneStateName = "Base Layer.None";

    //animation
    private AnimatorEventHandler animatorEvent;

    /// <summary>
    /// True only between MoveStart and MoveEnd; UpdatePutAnimation does nothing outside that span.
    /// </summary>
    private bool isMoving;
    /// <summary>
    /// Last order passed to SetOrderInLayer, exposed read-only through OrderInLayer.
    /// </summary>
    [ReadOnlyField, SerializeField] private int sortingOrder;
    protected const float defaultAvatarDelaySeconds = 2f;
    /// <summary>
    /// Taken from the first child in Awake; Working and Idle are played on it, and calls are
    /// skipped if it is null.
    /// </summary>
    protected Animator childAnimator;

    /// <summary>
    /// The first avatar still in the list, meaning the earliest linked one that has not been
    /// unlinked, or null when none are linked.
    /// </summary>
    public AvatarControl BelongMainAvatar
    {
        get
        {
            if (avatars.Count == 0)
            {
                return null;
            }
            return avatars[0];
        }
    }

    protected FacilityAnimeController animeController;

    /// <summary>
    /// The initial model is assigned directly, so onCreated is not hooked until Model is set
    /// through the property.
    /// </summary>
    private FacilityModel _facilityModel = new FacilityModel();

    protected FacilityBase() { }

    public List<AvatarControl> Avatars { get { return avatars; }}

    //養成所かアバターの方か誰かがリンクしてきたとき
    protected List<AvatarControl> avatars = new List<AvatarControl>();

    //グリッドで描かれる領域や設置地点
    [SerializeField]
    protected List<GridUV> walkableLocalTile = new List<GridUV>();

    public MstFacility MstData
    {
        get
        {
            return Model == null ? null : Model.Mst;
        }
    }


    //ゲームに保持するモデルデータを取得するときはこちら
    public FacilityModel Model
    {
        get
        {
            return _facilityModel;
        }
        set
        {
            _facilityModel = value;
            // ApplyModelTransform reads Model, so it only runs for a non-null value; after a null
            // assignment, MstData also returns null.
            if (value != null) {
                _facilityModel.onCreated = OnModelCreated;
                ApplyModelTransform();
            }
        }
    }


    public int OrderInLayer { get { return sortingOrder; } }

    /**
        このオブジェクトが動かせるかどうか
    */
    public virtual bool IsMovable()
    {
        if (MstData == null)
        {
            return false;
        }
        return MstData.movable;
    }

    /** 
        このオブジェクトを移動しているかどうか
    */
    public bool IsMoving()
    {
        return isMoving;
    }

    /**
        このオブジェクトが暇かどうか
    */
    public virtual bool IsStandBy()
    {
        return true;
    }

    /// <summary>
    /// オブジェクトの大きさからアップデートしたものをUVで取得
    /// </summary>
    /// <returns></returns>
    public override GridUV GetGridSize()
    {
        // Without master data the footprint is treated as a single 1×1 tile.
        if (MstData == null)
        {
            return new GridUV(1,1);
        }
        GridUV gridSize = new GridUV(MstData.sizeU, MstData.sizeV);
        // For Back facing, the master size goes through UVSwap so the footprint follows the turned
        // object.
        if (Direction == FacilityModel.Direction.Back)
        {
            gridSize.UVSwap();
        }
        return gridSize;
    }

    public FacilityCategory Category
    {
        get
        {
            return MstData.category;
        }
    }

    protected virtual void OnModelCreated()
    {
        
    }

    public virtual void OnChangeRankLevel(int beforeRankLevel, int currentRankLevel){}
    public virtual bool IsCallChangeRankLevel()
    {
        return false;
    }

    /**
        このオブジェクトがタップされたときの挙動
    */
    public virtual void PlayAction()
    {
        //施設をタップしたときのSE
        PlayTapSE();
        //施設をタップしたときのアニメーション
        animeController.ChangeStatus(FacilityAnimeController.AnimeStatus.Tap);
    }

    protected void PlayTapSE()
    {
        if (facilityTapSE != string.Empty)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(facilityTapSE, 0);
        }
    }

    public override void OnTap(bool isHome)
    {
        PlayAction();
    }

    public override void Awake()
    {
        base.Awake();
        // Keeps an animator the base class may already have set, and otherwise uses the one
        // required on this GameObject.
        if (animator == null)
        {
            animator = gameObject.GetComponent<Animator>();
        }
        // The handler must exist before the controller is built, because the constructor disables
        // it and hooks its state-change event.
        SetAnimatorEventHandler();
        if (animator != null)
        {
            animeController = new FacilityAnimeController(animator, animatorEvent);
        }
        animeController.OnChangedNoneAnimation = OnChangedNoneState;

        // Requires at least one child; the first child is the facility00 body used by the working
        // animations.
        childAnimator = gameObject.transform.GetChild(0).GetComponent<Animator>();
        // Stores each background sprite's original local z so SetOrderInLayer can offset from it
        // and later restore it; a sprite listed twice would make Add throw.
        foreach(var bg in bgSprites)
        {
            cachedBgZOrder.Add(bg, bg.transform.localPosition.z);
        }
    }

    private void SetAnimatorEventHandler()
    {
        // Reuses an existing handler on the object and adds one only when none is found.
        animatorEvent = gameObject.GetComponent<AnimatorEventHandler>();
        if (animatorEvent == null)
        {
            animatorEvent = gameObject.AddComponent<AnimatorEventHandler>();
        }
    }


    /**
        ゲーム上の座標
    */
    public virtual Vector3 Position
    {
        set
        {
            transform.position = value;
            // Snapping happens before the animation update because IsPutable reads
            // transform.position, so placement is judged at the snapped cell.
            AdjustGridPosition();
            UpdatePutAnimation();

        }
        get
        {
            return transform.position;
        }
    }

    public virtual void UpdatePutAnimation()
    {
        // While being dragged, the status toggles between Moving and CannotPut; ChangeStatus
        // ignores a repeated status, so calling this on every move does not restart the animation.
        if (isMoving)
        {
            if (IsPutable())
            {
                animeController.ChangeStatus(FacilityAnimeController.AnimeStatus.Moving);
            }
            else
            {
                animeController.ChangeStatus(FacilityAnimeController.AnimeStatus.CannotPut);
            }
        }
    }

    //オブジェクトの向き
    public virtual FacilityModel.Direction Direction { 
        get
        {
            return IsFront ? FacilityModel.Direction.Front : FacilityModel.Direction.Back;
        }
        set
        {
            // Values other than Front and Back leave the facing unchanged.
            switch (value)
            {
                case FacilityModel.Direction.Front:
                    SetFront();
                    break;
                case FacilityModel.Direction.Back:
                    SetBack();
                    break;
            }
        }
    }

    //オブジェクトのオブジェクトのワールド座標列の一番手前の草原の南の頂点のワールド座標
    public Vector3 Bottom
    {
        get
        {
            // Grid point plus size is the cell just past the far corner of the footprint; for
            // example, origin (4,5) with size 2×3 gives (6,8), which is converted to XY and raised
            // by half a grid height.
            return
                TerritorySettings.transformToXY(GetGridPoint() + GetGridSize())
                +
                new Vector3(0f, TerritorySettings.gridHeight / 2f);
        }
    }

    //旧向き対応のGridUVに変換した時を返す
    protected GridUV GetLocalUV(GridUV original)
    {
        GridUV ret = new GridUV(original);
        // Entries in walkableLocalTile and entrance tiles are authored for Front facing, so Back
        // facing turns them the same way as GetGridSize.
        if (Direction == FacilityModel.Direction.Back)
        {
            ret.UVSwap();
        }
        return ret;
    }
    protected Vector2[] GetLocalPath(Vector2[] original)
    {
        // Front facing returns the same array instance rather than a new one.
        Vector2[] ret = original;
        if (Direction == FacilityModel.Direction.Back)
        {
            //反転させる
            List<Vector2> retList = new List<Vector2>();
            foreach(Vector2 p in original)
            {

                // The projection onto up keeps only y, so dif is (-2x, 0) and the point is
                // mirrored across the y axis; (3,1) becomes (-3,1).
                Vector2 dot = Vector2.Dot(p,Vector2.up) * Vector2.up;
                Vector2 dif = 2*(dot - p);
                retList.Add(p + dif);
            }
            ret = retList.ToArray();
        }
        return ret;
    }

    protected Vector2Path GetLocalPath(Vector2Path original)
    {
        // Copies the loop flag and mirrors the points for the current facing.
        Vector2Path ret = new Vector2Path();
        ret.loop = original.loop;
        ret.path = GetLocalPath(original.path);
        return ret;
    }

    /// <summary>
    //ワールド座標でそのタイルの上を歩くことができるかどうか
    /// </summary>
    public bool IsWalkable(GridUV worldUV)
    {
        GridUV localUV = worldUV - GetGridPoint();
        // Negative local tiles lie before the origin and are rejected. Each listed tile is turned
        // to match the current facing before it is compared with the local offset.
        if (localUV.u < 0 || localUV.v < 0) return false;
        return walkableLocalTile.Exists(uv => GetLocalUV(uv) == localUV);

    }

    //内部的なデータに書かれた位置を確定した位置に変更
    private void AdjustGridPosition()
    {
        // CalculateGridPosition turns the free world position into the position of a grid cell.
        Vector3 adjustedPosition = CalculateGridPosition(transform.position);
        transform.position = adjustedPosition;
    }

    /// <summary>
    /// Copies view state into the model (grid cell and facing); ApplyModelTransform goes the other
    /// way.
    /// </summary>
    public void UpdateModelTransform()
    {
        GridUV gridUV = GetGridPoint();
        FacilityModel.Direction direction = Direction;
        Model.SetTransform(gridUV.u, gridUV.v, direction);
    }

    public void ApplyModelTransform()
    {
        // A model with no position yet leaves the transform where it is.
        if (Model.IsUnseted)
        {
            return;
        }

        // Facing is applied before the position so that the snap uses the footprint for the new
        // facing.
        Direction = Model.direction;
        GridUV gridUV = new GridUV(Model.U, Model.V);
        transform.position = TerritorySettings.transformToXY(gridUV);
        AdjustGridPosition();
    }

    /**
        モデルから再生成するときに呼び出される
    */
    public virtual void Restore( )
    {
    }

    //施設が持っている入り口
    public virtual GridUV GetEntranceTile(AvatarControl avatar)
    {
        // With an AreaEntrance, the entrance is its first local tile, turned to the facing and
        // offset by the grid point, so LocalTiles must not be empty; without one, the entrance is
        // the origin tile.
        AreaEntrance areaEntrance = GetComponent<AreaEntrance>();
        if (areaEntrance == null)
        {
            return GetGridPoint();
        }
        return GetGridPoint() + GetLocalUV(areaEntrance.LocalTiles[0]);
    }

    public virtual Vector2Path GetEntranceLocalPath(AvatarControl avatar)
    {
        // Gives the first entrance path, or null when there is no AreaEntrance or its path array
        // is null or empty.
        AreaEntrance areaEntrance = GetComponent<AreaEntrance>();
        if (areaEntrance == null)
        {
            return null;
        }
        if (areaEntrance.LocalPathes == null)
        {
            return null;
        }
        if (areaEntrance.LocalPathes.Length <= 0)
        {
            return null;
        }
        return areaEntrance.LocalPathes[0];
    }

    public virtual Vector2 GetRestoreAvatarPosition(AvatarControl avatar)
    {
        Vector2 ret;
        Vector2Path pathes = GetEntranceLocalPath(avatar);
        // A path needs at least two points to be used; its first point is in the facility's local
        // space and is converted to world space with z dropped. Otherwise the centre of the
        // entrance tile is used.
        if (pathes != null && pathes.path != null && pathes.path.Length > 1)
        {
            ret = (Vector2)transform.TransformPoint(pathes.path[0]);
        }
        else
        {
            ret = (Vector2)TerritorySettings.tileCenter(GetEntranceTile(avatar));
        }
        return ret;
    }

    protected virtual AvatarModel GetHandoffButler()
    {
        AvatarModel butler = AvatarModel.Dummy.Butler;
        // Ids are negative butler counts; with 3 butlers the handoff butler gets id -3.
        int entranceId = SingletonBehaviour<AvatarManager>.Instance.ButlerCount * -1;
        butler.id = entranceId;
        return butler;
    }

    //この施設に指定したアバターを生成する
    public virtual AvatarControl LinkAvatar(
        AvatarModel avatarModel,
        bool restore,
        float delaySeconds = 0f
    )
    {
        // A null model links nothing and returns null.
        if (avatarModel == null)
        {
            return null;
        }
        // Reuses an avatar already linked with the same id, so linking twice does not spawn a
        // second control.
        AvatarControl avatarControl = GenerateAvatarControl(avatarModel, restore, delaySeconds);
        if (!avatars.Contains(avatarControl))
        {
            avatars.Add(avatarControl);
        }

        // An avatar still held by an AmusementDecoFacility is released from it first, with no
        // delay, before it is assigned here.
        if(avatarControl.Facility is AmusementDecoFacility) {
            avatarControl.Facility.UnlinkAvatar(avatarControl, 0.0f);
        }

        avatarControl.Facility = this;
        // Restoring keeps the avatar's saved work state, so a new work assignment is only made for
        // a fresh link.
        if (!restore)
        {
            avatarModel.AssignWork();
        }

        //施設に紐づけをした
        avatarModel.AssignFacility();
        IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
        return avatarControl;
    }

    protected AvatarControl GenerateAvatarControl(
        AvatarModel avatarModel,
        bool restore,
        float delaySeconds
        )
    {
        // Restore places the avatar at the facility right away through PutAvatar; a new link makes
        // it walk there after delaySeconds.
        AvatarControl avatarControl = avatars.Find(a => a.Id == avatarModel.id);
        if (avatarControl == null)
        {
            if (restore)
            {
                avatarControl = PutAvatar(avatarModel);
            }
            else
            {
                avatarControl = EnterAvatar(avatarModel, delaySeconds);
            }
        }
        return avatarControl;
    }

    /**
        この施設は持っているアバターを帰らせる
    */
    public virtual void UnlinkAvatar(AvatarControl avatar, float delaySeconds = 0f)
    {
        // Avatars not linked here are ignored.
        if (!avatars.Contains(avatar))
        {
            return;
        }

        // The work history is renewed before the facility link and the work are cleared, while the
        // model still refers to this facility's work.
        RenewalAvatarWorkHistory(avatar.ModelData);

        //施設の紐づけを解除した
        avatar.ModelData.UnassignFacility();

        avatar.Facility = null;
        avatar.ResetAnimator();
        //仕事を終了した
        avatar.ModelData.CompleteWork();
        // LeaveAvatar runs before Remove because it checks that the avatar is still in the list
        // and returns early otherwise.
        LeaveAvatar(avatar, delaySeconds);
        avatars.Remove(avatar);
        IngameController.Instance.IngameUIRoot.UpdateAvatarLabel();
    }

    protected virtual AvatarControl PutAvatar(AvatarModel avatarModel)
    {
        AvatarControl avatarControl = SingletonBehaviour<AvatarManager>.Instance.PutToTarget(avatarModel, this);
        return avatarControl;
    }

    protected virtual AvatarControl EnterAvatar(AvatarModel avatarModel, float delaySeconds)
    {
        AvatarControl avatarControl = SingletonBehaviour<AvatarManager>.Instance.GoToTarget(avatarModel, this, delaySeconds);
        return avatarControl;
    }

    protected virtual void LeaveAvatar(AvatarControl avatar, float delaySeconds)
    {
        if (!avatars.Contains(avatar))
        {
            return;
        }
        SingletonBehaviour<AvatarManager>.Instance.ReturnToMyHouse(avatar, this, delaySeconds);
    }

    //仕事の終了をサーバーに送る時にこちらを使う
    //仕事内容を子クラスで管理しているため、この施設でないとデータの整合性が取れない
    protected virtual void RenewalAvatarWorkHistory(AvatarModel avatarModel)
    {
        // The history entry is keyed by this facility's master id from the model.
        avatarModel.RenewalWorkHistory(Model.mstFacilityId);
    }

    //アバターがタップされた時
    public virtual void OnAvatarTap(bool isHome){}

    /**
        指定した位置にこの建物が侵入するタイル全てに
    */
    protected List<TerritoryAttribute> GetTerritoryAttributeList(Vector3 pos)
    {
        List<TerritoryAttribute> list = new List<TerritoryAttribute>();
        GridUV gridPos = TerritorySettings.transformToGridPoint(pos);
        GridUV size = GetGridSize();
        // Visits every tile in the footprint starting at the grid cell of pos; tiles with no
        // attribute, such as those outside the territory, are skipped, which makes the list
        // shorter than u×v.
        for(int u = gridPos.u ; u < gridPos.u + size.u ; ++u)
        {
            for(int v = gridPos.v ; v < gridPos.v + size.v ; ++v)
            {
                TerritoryAttribute ta = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(u,v);
                if (ta != null)
                {
                    list.Add(ta);
                }
            }
        }
        return list;
    }

    public bool IsPutable()
    {
        List<TerritoryAttribute> attributeList = GetTerritoryAttributeList(transform.position);
        //論理的な可動範囲の外に出ている
        if(attributeList.Count != GetGridSize().u * GetGridSize().v)
        {
            return false;
        }
        foreach (TerritoryAttribute attribute in attributeList)
        {
            //地形から得られた置けるかどうか
            if (attribute.GetTileType(this) != TerritoryTileType.PLAIN)
            {
                return false;
            }
        }
        return true;

    }


    public virtual void MoveStart()
    {
        // Forced ordering puts background sprites on the Default layer with the others. The order
        // and z of -32000 draw the dragged facility in front of everything, and linked avatars are
        // hidden during the drag.
        SetOrderInLayer(32000, true);
        Vector3 pos = transform.position;
        pos.z = -32000f;
        transform.position = pos;
        foreach(AvatarControl avatar in avatars)
        {
            avatar.gameObject.SetActive(false);
        }
        animeController.ChangeStatus(FacilityAnimeController.AnimeStatus.Moving);
        isMoving = true;
    }
    public virtual void MoveEnd()
    {
        // Sprite colours under facility00 are reset to white before the avatars reappear.
        ForceResetColor();        
        foreach(AvatarControl avatar in avatars)
        {
            avatar.gameObject.SetActive(true);
            // Avatars are placed back at the entrance of the facility's new position.
            avatar.transform.position = GetRestoreAvatarPosition(avatar);
            avatar.FacilityMoveEnd();
        }
        // UpdateOrders recomputes draw order for the new cell and replaces the forced 32000 order.
        UpdateOrders();
        animeController.ChangeStatus(FacilityAnimeController.AnimeStatus.None);
        isMoving = false;
    }

    public virtual void Remove()
    {
        Destroy(gameObject);
    }

    protected override void SetOrderInLayer(int order)
    {
        SetOrderInLayer(order, false);
    }

    protected virtual void SetOrderInLayer(int order, bool force)
    {
        sortingOrder = order;
        foreach (var body in Util.GetAllComponents<SpriteRenderer>(this.gameObject) )
        {

            // In normal mode, background sprites sit on FacilityGround with order 0, and depth
            // comes from z instead: with order 10 and cached z 0.5, z becomes -19.5.
            if( !force && bgSprites.Contains(body) )
            {
                body.sortingLayerName = "FacilityGround";
                body.sortingOrder = 0;
                Vector3 localPos = body.transform.localPosition;
                float cachedZOrder = 0f;
                cachedBgZOrder.TryGetValue(body, out cachedZOrder);
                localPos.z = (-order * 2) + cachedZOrder;
                body.transform.localPosition = localPos;
            }
            else
            {
                body.sortingLayerName = "Default";
                body.sortingOrder = order;
                // In forced mode, background sprites return to their cached z, so the -order
                // offset does not add to the forced position.
                if( bgSprites.Contains(body) )
                {
                    Vector3 localPos = body.transform.localPosition;
                    float cachedZOrder = 0f;
                    cachedBgZOrder.TryGetValue(body, out cachedZOrder);
                    localPos.z = cachedZOrder;
                    body.transform.localPosition = localPos;
                }
            }
        }
    }

    private Dictionary<SpriteRenderer, float> cachedBgZOrder = new Dictionary<SpriteRenderer, float>();
    public string facilityTapSE = string.Empty;

    protected void ResetFacility00(GameObject newFacility00)
    {
        // The new object is renamed even if the method then returns early.
        newFacility00.name = "facility00";
        GameObject oldFacility00 = gameObject.transform.GetChild(0).gameObject;
        if (oldFacility00 == newFacility00)
        {
            return;
        }
        // Only a first child named facility00 is replaced; otherwise a warning is logged and
        // nothing else changes.
        if(oldFacility00.name != "facility00")
        {
            Debug.LogWarning(oldFacility00 + "is not 'facility00' !!");
            return;
        }
        // Destroy takes effect at the end of the frame, so the old child still counts among the
        // siblings when the new one is moved to index 0.
        Destroy(oldFacility00);
        newFacility00.transform.SetSiblingIndex(0);
        Animator anime = gameObject.GetComponent<Animator>();
        RuntimeAnimatorController cachedController = anime.runtimeAnimatorController;

        // Clearing and reassigning the same controller makes the Animator bind again to the new
        // child hierarchy.
        anime.runtimeAnimatorController = null;
        anime.runtimeAnimatorController = cachedController;
    }

    //いまのアニメーションが終わって、noneアニメーションになった時
    private void OnChangedNoneState()
    {
        // Called by the controller when the idle state is entered; the animator and handler are
        // turned off. Status is set directly, without a trigger, so the next tap or move fires
        // again.
        animator.enabled = false;
        if (animatorEvent != null)
        {
            animatorEvent.enabled = false;
        }
        animeController.Status = FacilityAnimeController.AnimeStatus.None;

    }

    [ContextMenu("Print Position")]
    public void PrintPosition()
    {
        GridUV uv = GetGridPoint();
        // Logs the facility's grid cell as (u,v); the context menu makes it available from the
        // Inspector.
        Debug.Log("("+uv.u + "," + uv.v + ")");
    }

    protected void StartWorkingAnimation()
    {
        if (childAnimator != null)
        {
            childAnimator.Play("Working");
        }
    }

    protected void EndWorkingAnimation()
    {
        if (childAnimator != null)
        {
            childAnimator.Play("Idle");
        }
    }

    private void ForceResetColor()
    {
        // Only descendants of the child named facility00 are reset; if there is no such child,
        // nothing changes.
        Transform facility = this.transform.Find("facility00");

        if ((null != facility))
        {
            SpriteRenderer[] spriteRenderers = facility.GetComponentsInChildren<SpriteRenderer>();
            if (null != spriteRenderers)
            {
                foreach (SpriteRenderer sp in spriteRenderers)
                {
                    sp.color = Color.white;
                }
            }
        }
    }
}

/// <summary>
/// Triggers animator transitions for facility states. The animator is kept disabled while idle, and
/// the owner is told through OnChangedNoneAnimation when the idle state is reached again.
/// </summary>
public class FacilityAnimeController
{
    public enum AnimeStatus
    {
        None,
        Moving,
        CannotPut,
        Tap
    }
    AnimeStatus status;
    AnimatorEventHandler eventHandler;
    Animator animator;

    public System.Action OnChangedNoneAnimation;

    public FacilityAnimeController(Animator facilityAnimator, AnimatorEventHandler eventHandler)
    {
        animator = facilityAnimator;
        // Both components start disabled, so idle facilities do not run an animator; eventHandler
        // must be non-null here.
        animator.enabled = false;
        this.eventHandler = eventHandler;
        eventHandler.enabled = false;
        status = AnimeStatus.None;

        eventHandler.OnStateChanged = (prev, current) =>
        {
            // Every state change is checked, and only entering the state named by noneStateName
            // raises the callback.
            bool isNoneAnimation = current.nameHash == Animator.StringToHash(FacilityBase.noneStateName);
            if(isNoneAnimation && OnChangedNoneAnimation != null)
            {
                OnChangedNoneAnimation();
            }
        };
    }
    public Animator Animator
    {
        get
        {
            return animator;
        }
    }

    /// <summary>
    /// Setting Status directly fires no trigger; it is used to mark idle once the None state has
    /// already been reached.
    /// </summary>
    public AnimeStatus Status { get { return status; } set { status = value; } }

    public void ChangeStatus(AnimeStatus nextSta)
    {
        // A repeat of the current status is ignored; for example, a second Tap only plays again
        // after the status has gone back to None.
        if (status == nextSta)
        {
            return;
        }

        status = nextSta;

        // The animator and handler are enabled before the trigger is set, so the transition runs
        // and its state change is reported.
        animator.enabled = true;
        eventHandler.enabled = true;
        switch (nextSta)
        {
            case AnimeStatus.None:
                animator.SetTrigger("None");
                break;
            case AnimeStatus.Moving:
                animator.SetTrigger("Moving");
                break;
            case AnimeStatus.CannotPut:
                animator.SetTrigger("CannotPut");
                break;
            case AnimeStatus.Tap:
                animator.SetTrigger("Tap");
                break;
        }
    }
    public bool Is(AnimeStatus s)
    {
        return status == s;
    }
}
