/*
 * Scene controller for the prologue. After load it clears local storage and starts music, then
 * shows the terms window. Closing that window starts the prologue animation, and when the
 * animation finishes the tutorial advances and the scene moves to avatar creation.
 */
using System.Collections;
using UnityEngine;

public class PrologueController : SceneController {
	TOSWindow tosWindow = null;
	[SerializeField]
	GameObject animationObj = null;
	[SerializeField]
	GameObject nextObj = null;
	[SerializeField]
	PrologueView currentPrologue = null;

	/// <summary>
	/// Waits one frame before clearing local storage and starting the background music.
	/// </summary>
	protected override IEnumerator LoadSceneRoutine (int elapsedCount)
	{
		yield return null;

		GameController.LocalStorage.Clear();
		SingletonBehaviour<BgmManager>.Instance.Play("RYOUKA");
	}

	protected override void OnSceneLoaded()
	{
		//読み込んだ時、TOS用のWindowを起動させる
		tosWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<TOSWindow>("TOSWindow");
		// Any disappearance of the window counts as agreement and starts the prologue.
		tosWindow.OnDisappeared = OnAgreeTOS;
	}

	/// <summary>
	/// TOSのWindowが閉じられた時に呼ばれます。
	/// </summary>
	public void OnAgreeTOS()
	{
		ShowPrologue();
	}

	/// <summary>
	/// プロローグアニメーションが表示されます。
	/// </summary>
	public void ShowPrologue()
	{
		nextObj.SetActive(true);
		animationObj.SetActive(true);
		currentPrologue.gameObject.SetActive(true);
		// The finish handler is attached only after the prologue object has been activated.
		currentPrologue.OnFinish = PrologueFinish;
	}

	/// <summary>
	/// アバター生成へ移行する。
	/// </summary>
	public void PrologueFinish()
	{
		// The tutorial step is completed first; the scene changes only when NextState calls back.
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
		TutorialModel.NextState(() => MoveScene("AvatarCreate"));
	}

	public override void Escape()
	{
		ApplicationExit.ConfirmExit();
	}
}
