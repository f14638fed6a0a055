/*
 * Scene controller for the title screen. InitializeScene shows the version, starts loading a
 * banner in parallel and plays an opening transition, and sets loaded only at the end. The start
 * button locks input and runs Login, which fills the loading gauge from GameController's progress
 * until it is ready, then moves to the tutorial scene or the in-game scene. OnErrorRemove restores
 * the button and unlocks input so the player can retry. The downloaded banner texture is destroyed
 * along with the controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TitleController : SceneController
{
	#region Variables

	const string ImageUrl = "/assets/images/collaboration/image.png";

	[SerializeField]
	UISlider loadingGauge = null;
	[SerializeField]
	GameObject startButton = null;
	[SerializeField]
	GameObject webSiteButton = null;
	[SerializeField]
	GameObject contactButton = null;
	[SerializeField]
	UILabel progressLabel = null;
	[SerializeField]
	UILabel bundleVersionLabel = null;
	[SerializeField]
	Prefab whiteScreenPrefab = null;
	[SerializeField]
	Prefab blackScreenPrefab = null;
	[SerializeField]
	Prefab attentionPrefab = null;

	[SerializeField]
	UITexture eventTexture = null;
	Texture2D _eventTexture = null;
	[SerializeField]
	int textureW = 213;
	[SerializeField]
	int textureH = 213;

	/// <summary>
	/// Static, so the white screen and attention notice appear only on the first title visit in a
	/// process; later visits use the black screen.
	/// </summary>
	static bool sawAttention = false;

	#endregion //Variables

	#region Implement Method

	protected override IEnumerator InitializeScene ()
	{
		bundleVersionLabel.text = string.Format("ver {0}", BundleInfo.ShortVersion);

		// Runs alongside the transitions, so a slow banner download never delays the title.
		StartCoroutine(ShowBanner());

		// 全部読み込んでから行うべき処理
		if(!sawAttention)
		{
			ScreenTransition whiteScreen = SingletonBehaviour<UIManager>.Instance.GenerateUI<ScreenTransition>(whiteScreenPrefab);
			ScreenTransition attention = SingletonBehaviour<UIManager>.Instance.GenerateUI<ScreenTransition>(attentionPrefab);
			whiteScreen.Open(false);
			attention.Open(false);
			yield return StartCoroutine(whiteScreen.Transit(true));
			// Holds the white screen for two seconds before the attention transition.
			yield return new WaitForSeconds(2);

			yield return StartCoroutine(attention.Transit(true));
			sawAttention = true;
		}
		else
		{
			ScreenTransition blackScreen = SingletonBehaviour<UIManager>.Instance.GenerateUI<ScreenTransition>(blackScreenPrefab);
			blackScreen.Open(false);
			yield return StartCoroutine(blackScreen.Transit(true));
		}

		// loaded is set last, after the transition has finished.
		SingletonBehaviour<BgmManager>.Instance.Play("RYOUKA");
		// 画面描画やタッチ処理等、必要な処理の終了後にセットする
		loaded = true;
	}

	IEnumerator ShowBanner()
	{
		eventTexture.gameObject.SetActive(false);

		// The asset base URL can be used only once the server configuration is known, so the
		// request waits for it.
		while(!SingletonBehaviour<GameController>.Instance.IsServerConfigured)
		{
			yield return null;
		}

		string eventImageUrl = Net.HTTP.AssetBaseUrl + ImageUrl;

		Action<ZaldeTia.HTTP> OnLoadSuccess = (ZaldeTia.HTTP http) =>
		{
			// The download can finish after this controller is destroyed, so the callback checks
			// for that before touching the UI.
			if(this != null)
			{
				Util.DeleteAllChildren(eventTexture.gameObject.transform);
				// The given size is only the starting size; LoadImage resizes the texture to the
				// decoded image.
				_eventTexture = new Texture2D(textureW, textureH, TextureFormat.ARGB32, false);
				_eventTexture.LoadImage( http.response.Data );
				eventTexture.mainTexture = _eventTexture;
				eventTexture.gameObject.SetActive(true);
			}
		};

		ZaldeTia.HTTP.Get(new Uri(eventImageUrl)
			, null
			, OnLoadSuccess
			, (http) =>
			{
				return false;
			});
	}

	#endregion //Implement Method

	#region Custom Method

	/// <summary>
	/// スタートボタンが押されている時の呼び出し.
	/// </summary>
	public void OnStartButtonClicked()
	{

		loadingGauge.gameObject.SetActive(true);
		progressLabel.gameObject.SetActive(true);
		startButton.SetActive(false);

		SceneController.Current.LockInput();
		StartCoroutine(Login());
	}

	/// <summary>
	/// ログイン処理.
	/// </summary>
	IEnumerator Login()
	{

		SingletonBehaviour<GameController>.Instance.Initialize();

		// Read once, before loading starts. A count of 0 leaves the gauge full; otherwise, for
		// example, progress 3 of 8 shows 0.375, clamped to the range 0 to 1.
		int progressCount = SingletonBehaviour<GameController>.Instance.LoadingProgressCount ;
		while(!SingletonBehaviour<GameController>.Instance.IsReady)
		{
			progressLabel.text = SingletonBehaviour<GameController>.Instance.LoadingString;
			float targetRate = 1f;

			if(progressCount > 0)
			{
				int progress = SingletonBehaviour<GameController>.Instance.CurrentLoadingProgress;
				targetRate = Mathf.Clamp01((float)progress / progressCount);
			}

			loadingGauge.value = targetRate;

			yield return null;
		}

		// Forces the gauge to full even if the last progress read was below the total.
		loadingGauge.value = 1;

		// 終了の呼び出し
		OnLogined();
	}

	/// <summary>
	/// Undoes the changes made by OnStartButtonClicked so that login can be started again.
	/// </summary>
	public override void OnErrorRemove()
	{
		base.OnErrorRemove();

		startButton.SetActive(true);
		loadingGauge.gameObject.SetActive(false);
		progressLabel.gameObject.SetActive(false);

		SceneController.Current.UnlockInput();
	}

	public void OnLogined()
	{
		SingletonBehaviour<GameController>.Instance.ResetErrorCount();

		// リセットしておく
		progressLabel.text = string.Empty;

		// During the tutorial the next scene comes from TutorialManager instead of going in-game.
		if(SingletonBehaviour<TutorialManager>.Instance.InTutorial)
		{
			MoveScene(SingletonBehaviour<TutorialManager>.Instance.GetTutorialSceneName());
		} else {
			MoveScene("Ingame");
		}
	}

	public void OnTitleSettingButton()
	{
		SingletonBehaviour<UIManager>.Instance.PresentUI<TitleSettingWindow>("TitleSettingWindow");
	}

	/// <summary>
	/// 左下の帰るボタン処理
	/// </summary>
	public override void Escape()
	{
		ApplicationExit.ConfirmExit();
	}

	void UnloadEventTexture()
	{
		if(_eventTexture != null)
		{
			DestroyImmediate(_eventTexture);
		}
	}

	/// <summary>
	/// Releases the banner texture before the base class cleanup runs.
	/// </summary>
	protected override void OnDestroy ()
	{
		UnloadEventTexture();
		base.OnDestroy();
	}
	#endregion //Custom Method
}
