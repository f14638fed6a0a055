/*
 * Retires the avatar given to SetParameters and waits until its retirement report arrives. Rank
 * points from the report are added, and if that creates an event, IsReloadBringFriend stays on
 * until that event finishes.
 */
using UnityEngine;
using System.Collections;

public class EventRetire : EventBase
{
    private AvatarModel retireAvatar;

    // ---------- Initialize ---------- //
    public EventRetire()
    {
    }

    public void SetParameters(AvatarModel avatar)
    {
        this.retireAvatar = avatar;
    }

    // ---------- Flow ---------- //
    protected override IEnumerator Flow()
    {
        yield return this.PlayRetireCutin();
    }

    // ---------- Cutin ---------- //
    private IEnumerator PlayRetireCutin()
    {
        var finish = false;
        var _avatar = this.retireAvatar;

        // finish is set only in the innermost callback, so the flow waits for both
        // AvatarManager.Retire and the model's own Retire to call back.
        SingletonBehaviour<AvatarManager>.Instance.Retire(_avatar, false, (working) =>
        {
            _avatar.Retire((calReport) =>
            {
                // 隠居で評判ポイント増加
                var eve = IngameController.Instance.IncreaseRankPoint(calReport.increaseRankPoint, Vector3.zero);

                if (eve != null)
                {
                    // The flag is cleared only by the new event's finish callback, not by its stop
                    // callback.
                    IngameController.Instance.IsReloadBringFriend = true;

                    // 友達キャラクターのランキング遷移を完了させるまで、評判カウント増加イベントの中断処理を止める
                    eve.onEventFinish = () =>
                    {
                        IngameController.Instance.IsReloadBringFriend = false;  // 中断再開
                    };
                }

                finish = true;
            },
            null);
        });

        while (!finish)
        {
            yield return null;
        }
    }
}
