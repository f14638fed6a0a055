/*
 * Drives the DNA inheritance reference scene with the same DNACommon initialization and rank-based
 * BGM as DNA manipulation, but queues the DNAReferenceTap supplemental tutorial; Escape returns to
 * Ingame.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// DNA遺伝情報シーンのコントローラ
/// </summary>
public class DNAReferenceController : SceneController
{
    protected override IEnumerator LoadSceneRoutine(int elapsedCount)
    {
        // DNA操作シーン初期化コルーチン待ち
        SingletonBehaviour<DNACommon>.Instance.Initialize();
        while (SingletonBehaviour<DNACommon>.Instance.IsInitialized == false)
        {
            yield return null;
        }

        UserModel user = SingletonBehaviour<GameController>.Instance.User;
        this.PlayBGMWithUserRank(user.RankLevel);

        // Runs only after initialization and BGM, so the tutorial is queued while the loading
        // screen is still up.
        TutorialManager.Instance.InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories.DNAReferenceTap);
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
