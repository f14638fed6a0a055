/*
 * Removable obstacle tile. Start snaps it to its grid cell. A tap at home opens a destruction
 * dialog after the GetExclusionTool tutorial step, unless an untapped block touches the tile or
 * its removal animation has finished. Choosing removal spends one matching tool if the player
 * holds any, and otherwise offers a crystal-payment window. Either path reaches RemoveCommon,
 * which grants rank points, plays the sound and cut animation, removes the tile from the territory
 * and sends the request; the reply grants the drop. CheckDestroy destroys the object only once the
 * reply flag and the animation flag are both true.
 */
using System;
using System.Collections;
using UnityEngine;

public class ObstacleObject : TileObject
{
    protected MstObstacle mstObstacle;
    protected DestructionDialog dialog;
    [SerializeField]
    private RuntimeAnimatorController cutAnimatorController;
    /// <summary>
    /// Set true inside the request callback, after the drop has been granted.
    /// </summary>
    protected bool sentRemove;
    /// <summary>
    /// Set when the cut animation reports its end, or at once when there is no AnimationControl; it
    /// also stops the dialog from reopening.
    /// </summary>
    protected bool playedRemoveAnime;

    /// <summary>
    /// An empty value means no sound plays on tap.
    /// </summary>
    public string tapSe = string.Empty;
    [SerializeField]
    protected string diamondOpneSe = "se_common_open";

    public override void Start()
    {
        base.Start();

        // マスへ追従(配置直後用)
        Vector3 followPosition = CalculateGridPosition(transform.position);
        transform.position = followPosition;
        UpdateOrders();
    }

    public override void OnTap(bool isHome)
    {
        base.OnTap(isHome);

        if (tapSe != string.Empty)
            SingletonBehaviour<SoundManager>.Instance.PlaySound(tapSe);

        //　遠隔訪問中
        if (!isHome)
            return;

        OpenDestructionDialog();
    }

    void OpenDestructionDialog()
    {
        // 隣接する未開放ブロックがあれば終了
        if (IsPiledUntappedBlock())
            return;

        // 赤い解体ダイアログを出したときは既に解体アニメが終了(DestroyMachineがDestroyを開始)していたら開かない
        if (playedRemoveAnime) { return; }

        SingletonBehaviour<TutorialManager>.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.GetExclusionTool,
            () =>
            {
                // The tool is looked up by the obstacle's item id when the dialog opens, so
                // SetMstObstacle must have been called before a tap.
                var item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(mstObstacle.mstItemId);

                dialog = DestructionDialog.Generate(gameObject, ToolTipPosition());
                dialog.SetToolItem(item);
                // Remove is the selection listener; it returns false on both of its paths.
                dialog.SetOnSelectListener(Remove);

                // ダイアログが閉じたらアニメーションを終了する
                dialog.OnClose = () => {
                    // Unity's overloaded null check skips the animator once this obstacle has been
                    // destroyed.
                    if (this != null)
                    {
                        animator.SetBool("Select", false);
                    }
                };
                animator.SetBool("Select", true);
            }, priority:true);
    }

    /// <summary>
    /// 未開放ブロックに接しているかをチェック
    /// </summary>
    /// <returns></returns>
    private bool IsPiledUntappedBlock()
    {
        // Returns true only when the grid attribute is a TerritoryAttribute with a non-null
        // UntappedBlock.
        if (GridAttribute == null) { return false; }

        TerritoryAttribute attribute = GridAttribute as TerritoryAttribute;
        if (attribute == null) { return false; }

        if (attribute.UntappedBlock == null) { return false; }

        return true;
    }

    public void SetMstObstacle(MstObstacle mst)
    {
        mstObstacle = mst;
    }

    protected virtual bool Remove(GameObject gameObject)
    {
        var item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(mstObstacle.mstItemId);
        // The crystal cost is read from config on both paths; on the tool path it is passed along
        // unused.
        var needCrystal = Mst.Instance.mstConfig.prices.obstacleRemoveCost;

        // With at least one tool, one is consumed and the plain Remove request is sent; with none,
        // removal waits for the window's onUseCrystal.
        if (item.amount > 0)
        {
            item.DecreaseAmount(1);
            RemoveCommon(RemovedObstacleModel.Remove, needCrystal, null);
        }
        else
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(diamondOpneSe);

            var message = Localization.Get("Obstacle.UseDiamondWindow.Message");
            var useDiamondWindow = UseDiamondWindow.Generate(
                message,
                needCrystal,
                Localization.Get("Obstacle.UseDiamondWindow.OK"),
                Localization.Get("Obstacle.UseDiamondWindow.Cancel"),
                Localization.Get("Obstacle.UseDiamondWindow.NoticeMessage")
            );

            // applyMethod comes from the window and is run with the cost inside the server
            // callback.
            useDiamondWindow.onUseCrystal = (applyMethod) => {
                RemoveCommon(RemovedObstacleModel.AlchemizeRemove, needCrystal, applyMethod);
            };
        }

        return false;
    }

    private void RemoveCommon(Action<MstObstacle, Action<RemovedObstacleModel>> request, int needCrystal, Action<int, Vector3> applyMethod)
    {
        Vector3 pos = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(transform);
        // Rank points are granted before the request is sent, at the tile's UI position.
        IngameController.Instance.IncreaseRankPoint(FacilityModel.DESTROY_GAIN_RANK_POINT, pos);

        // Stone obstacles play the crash sound; every other category plays the wood-cut sound.
        if (mstObstacle.category == ObstacleCategory.Stone)
            SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate("se_etc_stone_crash");
        else
            SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate("se_etc_wood_cut");

        PlayCutAnimation();

        if (dialog != null)
            dialog.Close();

        // The tile leaves the territory immediately, but its GameObject stays until CheckDestroy
        // sees both flags.
        SingletonBehaviour<IngameTerritory>.Instance.Remove(this);

        request(mstObstacle, (RemovedObstacleModel model) =>
        {
            if (applyMethod != null)
                applyMethod(needCrystal, Vector3.zero);

            // A null drop id becomes 0 through GetValueOrDefault; if the lookup returns null,
            // GainDropItem does nothing.
            MstObstacleDrop mstObstacleDrop = MstObstacleDrop.FindByID(model.mstObstacleDropId.GetValueOrDefault());

            GainDropItem(mstObstacleDrop, pos); // 報酬Dropの取得(クリスタル、または、どうぐ). 入手エフェクトの演出も走らせる.

            SingletonBehaviour<ObstacleControl>.Instance.AddRemovedObstacleModel(model); // 報酬取得後に作る...とShopManifestの前段になるため.

            sentRemove = true;
        });

        AnimationControl anime = GetComponent<AnimationControl>();

        // With AnimationControl, the flag waits for its onDestroyDeadTree callback; without it,
        // the animation counts as played at once.
        if (anime != null)
        {
            anime.onDestroyDeadTree = OnPlayedRemoveAnimation;
        }
        else
        {
            OnPlayedRemoveAnimation();
        }

        // The watcher starts last, after both flag sources have been set up.
        StartCoroutine(CheckDestroy());
    }


    /// <summary>
    /// 障害物のドロップの取得
    /// </summary>    
    protected void GainDropItem(MstObstacleDrop mstObstacleDrop, Vector3 pos)
    {
        // Only one reward kind is granted, checked in the order crystal, money, item; for example,
        // a drop with both crystal and money gives only the crystal.
        if (mstObstacleDrop == null) { return; }

        // クリスタルが入っている場合
        if (mstObstacleDrop.crystal != null)
        {
            // クリスタル増やす
            SingletonBehaviour<GameController>.Instance.User.Crystal += (int)mstObstacleDrop.crystal;

            // アイコン使った演出
            SingletonBehaviour<IconLauncher>.Instance.CreateHomingCrystalIcon(pos, (int)mstObstacleDrop.crystal);

        }
        // お金が入っている場合
        else if (mstObstacleDrop.money != null)
        {
            // お金増やす
            SingletonBehaviour<GameController>.Instance.User.Money += (int)mstObstacleDrop.money;

            // アイコン使った演出
            SingletonBehaviour<IconLauncher>.Instance.CreateHomingMoneyIcon(pos, (int)mstObstacleDrop.money);

        }
        // アイテムが入っている場合
        else if (mstObstacleDrop.mstItemId != null)
        {
            // アイテム増やす
            int amount = FacilityModel.DESTROY_GAIN_ITEM_AMOUNT;
            // The item count comes from the fixed DESTROY_GAIN_ITEM_AMOUNT, not from the drop.
            var mstItem = MstItem.FindByID((int)mstObstacleDrop.mstItemId);

            IngameController.Instance.ObtainItemWithHomingIcon(mstItem, amount, pos);
        }

    }
    protected void OnPlayedRemoveAnimation()
    {
        playedRemoveAnime = true;
    }

    protected IEnumerator CheckDestroy()
    {
        // 報酬Dropの取得、および、演出終了とObstacle削除(Scene視点のDestroy)の先行タイミングを同期する
        while (sentRemove == false || playedRemoveAnime == false)
        {
            // Waits one frame between checks.
            yield return null;
        }

        Destroy(this.gameObject);
        yield break;
    }

    protected void PlayCutAnimation()
    {
        // The animator is re-enabled and switched to the cut controller, and the polygon collider
        // is turned off.
        animator.enabled = true;
        animator.runtimeAnimatorController = cutAnimatorController;
        animator.Play("Cut");
        gameObject.GetComponent<PolygonCollider2D>().enabled = false;
    }

    /// <summary>
    /// This override is empty and does not call the base, so nothing runs at the end of the tap
    /// animation.
    /// </summary>
    public override void OnEndTapAnimation(AnimatorStateInfo previous, AnimatorStateInfo current)
    {

    }
}
