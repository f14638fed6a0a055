/*
 * Drives the avatar creation scene: loading plays a fixed BGM rather than the rank-based one, the
 * AvatarCreate_Base UI opens once loading ends, and finishing creation advances the tutorial one
 * step and moves to Ingame.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// アバターを作成するシーンのコントローラ
/// </summary>
public class AvatarCreateController : SceneController
{
    /// <summary>
    /// 子孫の生成時に基本性別は固定
    /// </summary>
    public AvatarModel.Gender gender;

    /// <summary>
    /// 子孫の生成時に基本名前は固定
    /// </summary>
    public string userName;

    public int selectAvatarNumber = 0;

    /// <summary>
    /// Null whenever the current scene controller is of another type, because the as cast yields
    /// null instead of throwing.
    /// </summary>
    public static AvatarCreateController Instance { get { return SceneController.Current as AvatarCreateController; } }

    protected override IEnumerator LoadSceneRoutine(int elapsedCount)
    {
        yield return null;

        SingletonBehaviour<BgmManager>.Instance.Play("RYOUKA");
    }

    protected override void OnSceneLoaded()
    {
        // Base生成
        BaseUI baseUI = SingletonBehaviour<UIManager>.Instance.GenerateUI("AvatarCreate_Base");
        baseUI.Open();
    }

    public void OnAvatarCreateEnd()
    {
        SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
        MoveScene("Ingame");
    }

    public override void Escape()
    {
        ApplicationExit.ConfirmExit();
    }
};
