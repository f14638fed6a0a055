using UnityEngine;

/// <summary>
/// TutorialManagerイベントの転送役
/// </summary>
public class TutorialEventReceiver : MonoBehaviour
{
  /// <summary>
  /// チュートリアルを受け取る毎に呼ばれる
  /// </summary>
  /// <param name="scene">Scene.</param>
  /// <param name="tutorial">Tutorial.</param>
  public void EnterTutorial(TutorialScene scene, Tutorial tutorial)
  {
    // A new event object is made per call. SendMessage reaches every component on this GameObject
    // with a matching method, and by default logs an error if none has one.
    var e = new TutorialEvent();
    e.scene = scene;
    e.tutorial = tutorial;
    this.gameObject.SendMessage("OnEnterTutorial", e);
  }

  /// <summary>
  /// チュートリアルを抜ける毎に呼ばれる
  /// </summary>
  /// <param name="scene">Scene.</param>
  /// <param name="tutorial">Tutorial.</param>
  public void ExitTutorial(TutorialScene scene, Tutorial tutorial)
  {
    var e = new TutorialEvent();
    e.scene = scene;
    e.tutorial = tutorial;
    this.gameObject.SendMessage("OnExitTutorial", e);
  }
}
