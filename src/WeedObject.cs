/*
 * Weed variant of the obstacle. Removal follows the same tool-or-crystal choice, but sends its
 * request through the attached WeedModel, records a RemoveWeed achievement and plays the weed-cut
 * sound. In the server callback it grants the drop named by the current WeedModel, stops that
 * model's growth counter, swaps in the returned model and starts growth monitoring on it. It then
 * sets sentRemove so that CheckDestroy can finish. MyWeedModel must be assigned before a removal
 * is chosen.
 */
using System;
using UnityEngine;

public class WeedObject : ObstacleObject
{
    /// <summary>
    /// 見た目からでは判断できないWeedModelの受け皿
    /// </summary>
    public WeedModel MyWeedModel { get; set; }


    /// <summary>
    /// Replaces the base Remove; the base RemoveCommon is private, so this class keeps its own
    /// version.
    /// </summary>
    protected override bool Remove(GameObject gameObj)
    {
        var item = SingletonBehaviour<GameController>.Instance.Items.FindByMstID(mstObstacle.mstItemId);
        var needCrystal = Mst.Instance.mstConfig.prices.obstacleRemoveCost;

        if (item.amount > 0)
        {
            item.DecreaseAmount(1);
            // MyWeedModel.Remove is passed as the request, and its callback receives the new
            // WeedModel.
            RemoveCommon(MyWeedModel.Remove, needCrystal, null);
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

            useDiamondWindow.onUseCrystal = (applyMethod) => {
                // The crystal path passes the window's applyMethod, which runs with the cost once
                // the reply arrives.
                RemoveCommon(MyWeedModel.AlchemizeRemove, needCrystal, applyMethod);
            };
        }

        return false;
    }

    private void RemoveCommon(Action<Action<WeedModel>> request, int needCrystal, Action<int, Vector3> applyMethod)
    {
        // One removal is counted toward the achievement before the request is sent.
        IngameController.Instance.Achieve(MstAchievement.Category.RemoveWeed, 1);

        Vector3 pos = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(transform);
        IngameController.Instance.IncreaseRankPoint(FacilityModel.DESTROY_GAIN_RANK_POINT, pos);

        SingletonBehaviour<SoundManager>.Instance.PlaySoundImmediate("se_etc_weed_cut");
        PlayCutAnimation();
        if (dialog != null) dialog.Close();
        SingletonBehaviour<IngameTerritory>.Instance.Remove(this);

        request((WeedModel model) => {

            if (applyMethod != null)
                applyMethod(needCrystal, Vector3.zero);

            // The drop id is read from the old MyWeedModel, not from the returned model.
            MstObstacleDrop mstObstacleDrop = MstObstacleDrop.FindByID(MyWeedModel.mstObstacleDropId);

            GainDropItem(mstObstacleDrop, pos); // 報酬Dropの取得(クリスタル、または、どうぐ). 入手エフェクトの演出も走らせる.

            // 雑草の報酬取得はサーバーの報酬取得処理で行われるので、クライアント側からは
            // 現在の成長カウントを停止するのみ
            SingletonBehaviour<ObstacleControl>.Instance.StopTimerCount(MyWeedModel.counter);
            // The old model's counter stops before it is replaced by the returned model, which is
            // then handed to growth monitoring.
            SingletonBehaviour<ObstacleControl>.Instance.RenewalWeedModels(MyWeedModel, model);
            SingletonBehaviour<ObstacleControl>.Instance.GrowthMonitor(model);

            sentRemove = true;
        });

        AnimationControl anime = GetComponent<AnimationControl>();

        if (anime != null)
        {
            // As in the base class, the removal-animation flag waits for AnimationControl, or is
            // set at once when that component is missing.
            anime.onDestroyDeadTree = OnPlayedRemoveAnimation;
        }
        else
        {
            OnPlayedRemoveAnimation();
        }

        StartCoroutine(CheckDestroy());
    }
}
