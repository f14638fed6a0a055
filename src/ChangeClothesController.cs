/*
 * Drives the clothes-changing scene: loading starts ChangeClothes initialization, polls it each
 * frame, then plays the BGM for the user's rank; Escape returns to Ingame with a return sound.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 着せ替えのシーンのコントローラ
/// </summary>
public class ChangeClothesController : SceneController
{
    protected override IEnumerator LoadSceneRoutine(int elapsedCount)
    {
        //着せ替えシーン初期化コルーチン待ち
        SingletonBehaviour<ChangeClothes>.Instance.Initialize();
        // Loading, and with it the input lock set by the base class, lasts until this check
        // passes.
        while (SingletonBehaviour<ChangeClothes>.Instance.IsInitializeEnd() == false)
        {
            yield return null;
        }

        UserModel user = SingletonBehaviour<GameController>.Instance.User;
        this.PlayBGMWithUserRank(user.RankLevel);
    }

    public void MoveIngame()
    {
        MoveScene("Ingame");
    }

    public override void Escape()
    {
        base.Escape();

        MoveIngame();

        SingletonBehaviour<SoundManager>.Instance.PlaySound("se_common_return");
    }
};
