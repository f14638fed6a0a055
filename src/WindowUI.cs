/*
 * A modal window that puts a Halftone backdrop behind itself and hosts its own Switch-mode
 * NavigationController for nested screens. On Open it plays the open sound and takes the next free
 * NGUI depth. Under automatic render queue it also takes a queue 100 above the highest MainPanel,
 * then creates the halftone one step below itself. The halftone opens when the window's appear
 * animation ends, and the window's disappear waits until the halftone has gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WindowUI : BaseUI
{
	#region 定数
	private const int defaultRenderQueue = 3000;
	private const int incrementRenderQueue = 100;
	#endregion

	/// <summary>
	/// ハーフトーン
	/// </summary>
	protected Halftone halftone;

	/// <summary>
	/// ハーフトーンクローズの無効時
	/// </summary>
	public bool disableHalftoneClose;

	/// <summary>
	/// オープン時のアニメーションフラグ
	/// </summary>
	private bool cacheOpenAnimFlag;

	#region システム音系
	/// <summary>
	/// オープン時の効果音
	/// </summary>
	public string openSe = "se_common_open";

	/// <summary>
	/// クローズ時の効果音
	/// </summary>
	public string closeSe = "se_common_close";

	/// <summary>
	/// 戻るときの音 (スタックから上のNGUIを上げる時に鳴る）
	/// </summary>
	public string backSe = null;

	/// <summary>
	/// オープン時の効果音
	/// </summary>
	protected virtual void PlayOpenSound()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(openSe);
	}

	/// <summary>
	/// クローズ時の効果音
	/// </summary>
	protected virtual void PlayCloseSound()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(closeSe);
	}

	/// <summary>
	/// 戻るときの音 (スタックから上のNGUIを上げる時に鳴る）
	/// </summary>
	protected virtual void PlayBackSound()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(backSe);
	}
	#endregion


	/// <summary>
	/// ウィンドウUI
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		// In Switch mode, pushing a nested screen suspends the previous one, and each pop plays
		// backSe through OnPopUI.
		localNavigation = new NavigationController(this, NavigationController.NavigationType.Switch);
		localNavigation.OnPopUI = OnPopUI;
	}

	/// <summary>
	/// UIを開く
	/// </summary>
	public override void Open(bool animation)
	{
		// Ignored while an animation is running, so repeated calls neither reopen the window nor
		// repeat the sound.
		if (IsAnimating) { return; }

		if (this.openSe != string.Empty)
		{
			this.PlayOpenSound();
		}

		//---- 描画順系を設定 -------
		this.BaseDepth = UIPanel.nextUnusedDepth;
		if (mainPanel.renderQueue == UIPanel.RenderQueue.Automatic)
		{
			BaseRenderQueue = WindowUI.NextUnusedRenderQueue();
		}

		if (halftone == null) { GenerateHalftone(); }

		this.cacheOpenAnimFlag = animation;
		base.Open(animation);
	}

	/// <summary>
	/// 閉じる
	/// </summary>
	public override void Close(bool animation)
	{
		if (this.IsAnimating) { return; }

		if (this.closeSe != string.Empty)
		{
			this.PlayCloseSound();
		}

		// The halftone clears this field when it finishes disappearing, and WaitHalftoneClose
		// polls for that.
		if (halftone != null) { halftone.OnDisappeared = () => { halftone = null; }; }

		base.Close(animation);
		if (halftone != null) { halftone.Close(animation); }
	}
	/// <summary>
	/// ハーフトーン生成
	/// </summary>
	private void GenerateHalftone()
	{
		halftone = SingletonBehaviour<UIManager>.Instance.GenerateUI<Halftone>("Halftone");
		halftone.transform.parent = this.transform;
		Util.Normalize(halftone.transform);

		//---- ハーフトーンの描画順をウィンドウ基準にして、自分は１つインクリメント -----
		halftone.BaseDepth = this.BaseDepth;
		halftone.BaseRenderQueue = this.BaseRenderQueue;

		halftone.OnClicked = () =>
		{
			if (!this.disableHalftoneClose)
			{
				// 選択肢以外の選択肢タップでクローズする
				this.OnCloseButtonClicked();
			}
		};

		// システム側のタップ音が鳴るので、ここで鳴るのを防ぐ。
		halftone.buttonSe.enabled = false;

		//---- ウィンドウの描画順はハーフトーンを基準にして１つインクリメント -----
		this.BaseDepth = halftone.BaseDepth + 1;
		BaseRenderQueue = halftone.BaseRenderQueue + 1;
	}

	/// <summary>
	/// 表示アニメーション終了時の処理
	/// </summary>
	protected override void OnAppear()
	{
		halftone.Open(this.cacheOpenAnimFlag);
		base.OnAppear();
	}

	/// <summary>
	/// 非表示中の処理
	/// </summary>
	protected override void OnDisappear()
	{
		StartCoroutine(WaitHalftoneClose(() => base.OnDisappear()));
	}

	/// <summary>
	/// ハーフトーン終了待ち
	/// </summary>
	private IEnumerator WaitHalftoneClose(System.Action finished)
	{
		// Polls once per frame until the halftone's disappear callback nulls the field, then runs
		// base.OnDisappear.
		while (halftone != null) { yield return null; }
		finished();
	}

	#region ネスティング処理
	/// <summary>
	/// ポップアップ時の処理
	/// </summary>
	public void OnPopUI(BaseUI ui)
	{
		if (backSe != string.Empty)
		{
			PlayBackSound();
		}
	}

	public void SetRootUI(BaseUI ui)
	{
		// The child's lock buttons join this window's list before the child becomes the root of
		// the local stack, which is pushed without animation.
		foreach (var button in ui.LockButtonsList)
		{
			lockButtons.Add(button);
		}

		AddChild(ui);
		localNavigation.PushUI(ui, false);
	}

	/// <summary>
	/// クローズボタンを押した時の処理
	/// </summary>
	public virtual void OnCloseButtonClicked()
	{
		Close();
	}

	/// <summary>
	/// 次の描画順を取得
	/// </summary>
	public static int NextUnusedRenderQueue()
	{
		int runtimePanels = int.MinValue;

		foreach (UIPanel panel in UIPanel.list)
		{
			if (panel.gameObject.name != "MainPanel") { continue; }
			runtimePanels = Mathf.Max(runtimePanels, panel.startingRenderQueue);
		}
		// For example, MainPanel queues of 3000 and 3100 give 3200. With no panel named MainPanel,
		// the default 3000 is used.
		return runtimePanels != int.MinValue ? runtimePanels + incrementRenderQueue : defaultRenderQueue;
	}
	#endregion
}
