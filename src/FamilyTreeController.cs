/*
 * Drives the family tree scene: loading waits for FamilyTree initialization and, unlike the other
 * scenes here, leaves the BGM unchanged; Escape returns to Ingame with a return sound.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 家系図を開くシーンのコントローラ
/// </summary>
public class FamilyTreeController : SceneController
{
    protected override IEnumerator LoadSceneRoutine(int elapsedCount)
    {
        //家系図シーン初期化コルーチン待ち
        SingletonBehaviour<FamilyTree>.Instance.Initialize();
        while (SingletonBehaviour<FamilyTree>.Instance.IsInitializeEnd() == false)
        {
            yield return null;
        }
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
