/*
 * Boots and supervises the game session as a singleton. On first awake it hooks log and HTTP error
 * callbacks, creates the manager prefabs under itself and starts a client version check.
 * Initialize() stops pending work and clears state, then runs a chain of coroutines once the
 * server is configured: environment and server clock, sign-in, master data and assets, then user
 * data, ending with IsReady. The loaded models are held here behind read-only properties, and the
 * nested LocalStorage reads them back. Crystal spending and in-app purchases change User.Crystal.
 * Client log errors and HTTP failures feed one error state that shows a window and, when it
 * closes, restarts the scene or returns to the title.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ZaldeTia;
using BestHTTP;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public class GameController : SingletonBehaviour<GameController>
{
	//======================================================================
	// PlayerPrefs Key
	//======================================================================
	public const string PleyerPrefsKeyHead = "Zaldetia/tugume/";
	
	//======================================================================
	// Constant
	//======================================================================
	private const int FourceTitleErrorCount = 4;

	//======================================================================
	// Prefab
	//======================================================================
	[SerializeField]
	private Prefab sharedPrefab;

	[SerializeField]
	private Prefab fingerGesturesPrefab;

	[SerializeField]
	private Prefab assetBundleLoaderPrefab;

	[SerializeField]
	private Prefab uiManagerPrefab;

	[SerializeField]
	private Prefab avatarManagerPrefab;
	
	[SerializeField]
	private Prefab avatarIconManagerPrefab;
	
	[SerializeField]
	private Prefab soundManagerPrefab;
	
	[SerializeField]
	private Prefab bgmManagerPrefab;
	
	[SerializeField]
	private Prefab tutorialManagerPrefab;
	
	[SerializeField]
	private Prefab assetManagerPrefab;

	[SerializeField]
	private Prefab pushNotificationPrefab;

	[SerializeField]
	private Prefab adjustPrefab;

	//======================================================================
	// Loading Progress
	//======================================================================
	public enum LoadingProgress
	{
		/// <summary>
		/// Stages in load order. CurrentLoadingProgress casts the current stage to int and
		/// LoadingProgressCount casts Count (4), so a loading screen can show, for example,
		/// CommonAsset as stage 2 of 4.
		/// </summary>
		Login,
		MasterData,
		CommonAsset,
		CommonUserData,
		Count,
	}

	//======================================================================
	// Field
	//======================================================================
	private GameEnvironment environment;
	private UserModel user;
	private AvatarCollection avatars;
	private ProposalCollection proposals;
	private FacilityCollection facilities;
	private ItemCollection items;
	private CostumeCollection costumeInventory;

	/// <summary>
	/// Each loading coroutine writes these so a loading screen can poll them; Reset sets them back
	/// to Login and null.
	/// </summary>
	private LoadingProgress loadingProgress;
	private string loadingString;

	/// <summary>
	/// Set true only as the last step of _Initialize and cleared by Reset, so it holds only after
	/// every load step has finished.
	/// </summary>
	private bool isReady = false;
	/// <summary>
	/// True from the start of PurchaseRoutine until the purchase succeeds, the cancel dialog closes
	/// or an error window closes; PurchaseRoutine waits for it to clear before calling
	/// onPurchaseEnd.
	/// </summary>
	private bool inPurchase = false;

	/// <summary>
	/// Latched true by the first completed version check. Reset does not clear it, so later
	/// SetServerConfiguration calls skip the check.
	/// </summary>
	private bool isServerConfigured = false;

	private GameTime lastLoggedAt;

	//======================================================================
	// Property
	//======================================================================
	public bool IsServerConfigured
	{
		get{ return isServerConfigured; }
	}

	public bool IsReady
	{
		get{ return isReady; }
	}

	public bool InPurchase
	{
		get{ return inPurchase; }
	}
	
	public GameEnvironment Environment
	{
		get{ return environment; }
	}
	
	public UserModel User
	{
		get{ return user; }
	}

	public AvatarCollection Avatars
	{
		get{ return avatars; }
	}
	
	public FacilityCollection Facilities
	{
		get{ return facilities; }
	}
	
	public ItemCollection Items
	{
		get{ return items; }
	}
	
	public CostumeCollection CostumeInventory
	{
		get{ return costumeInventory; }
	}
	
	public ProposalCollection Proposals
	{
		get{ return proposals; }
	}

	public int LoadingProgressCount
	{
		get{ return (int)LoadingProgress.Count; }
	}

	public int CurrentLoadingProgress
	{
		get{ return (int)loadingProgress; }
	}

	public string LoadingString
	{
		get{ return loadingString; }
	}

	public GameTime LastLoggedAt
	{
		get{ return lastLoggedAt; }
	}

	//======================================================================
	// Unity Event Handler
	//======================================================================
	public override void SingleAwake()
	{
		Localization.language = "Japanese";

		// Both the main-thread and threaded log callbacks go to OnClientError, so an error or
		// exception logged anywhere enters the error flow; OnDestroy unregisters them.
		Application.RegisterLogCallback(OnClientError);
		Application.RegisterLogCallbackThreaded(OnClientError);

		// Initialize Net.HTTP
		InitiateUniRxMainThreadDispatcher();
		Net.HTTP.Initialize();
		// Every failure reported through the global HTTP error event reaches OnServerError by way
		// of HTTPErrorHandler.
		ZaldeTia.HTTP.OnErrorGlobal += HTTPErrorHandler;

		// Create Managers
		Util.InstantiateTo(gameObject, sharedPrefab);
		// Each manager becomes a child of this object and is reached later through
		// SingletonBehaviour<T>.Instance, for example UIManager in Reset and AssetBundleLoader in
		// AbortAll, so these must exist before Initialize runs.
		Util.InstantiateTo(gameObject, fingerGesturesPrefab);
		Util.InstantiateTo(gameObject, assetBundleLoaderPrefab);
		Util.InstantiateTo(gameObject, uiManagerPrefab);
		Util.InstantiateTo(gameObject, avatarManagerPrefab);
		Util.InstantiateTo(gameObject, avatarIconManagerPrefab);
		Util.InstantiateTo(gameObject, soundManagerPrefab);
		Util.InstantiateTo(gameObject, bgmManagerPrefab);
		Util.InstantiateTo(gameObject, tutorialManagerPrefab);
		Util.InstantiateTo(gameObject, assetManagerPrefab);
		Util.InstantiateTo(gameObject, pushNotificationPrefab);
		Util.InstantiateTo(gameObject, adjustPrefab);

		// SDK
		InitAdvertiseSDK();

		// Starts the version check at launch with no continuation. When Initialize calls this
		// again after the check has finished, it proceeds immediately.
		SetServerConfiguration(null, false);
	}

	/// <summary>
	/// Runs onSuccess once the server configuration is known: at once if already configured,
	/// otherwise after CheckClientVersion reports a state. The state "review" turns on ServerConfig
	/// review mode and points Net.HTTP's API and asset base URLs at ServerConfig's values; any
	/// other state leaves the URLs unchanged. globalHook is passed through to the check unchanged.
	/// </summary>
	public void SetServerConfiguration(Action onSuccess, bool globalHook)
	{
		if(isServerConfigured)
		{
			if(onSuccess != null) onSuccess();
			return;
		}

		GameEnvironment.CheckClientVersion(delegate(string state) {
			if(state == "review")
			{
				ServerConfig.ReviewMode = true;
				Net.HTTP.BaseUrl = ServerConfig.ServerBaseUrl;
				Net.HTTP.AssetBaseUrl = ServerConfig.AssetBaseUrl;
			}
			isServerConfigured = true;

			if(onSuccess != null) onSuccess();
		}, globalHook);
	}
	
	/// <summary>
	/// Only the live singleton unhooks, so destroying a duplicate instance does not remove the
	/// handlers the real one registered.
	/// </summary>
	public void OnDestroy()
	{
		// Clear HTTP.Error global handler
		if(GameController.Instance == this)
		{
			ZaldeTia.HTTP.OnErrorGlobal -= HTTPErrorHandler;
			
			Application.RegisterLogCallback(null);
			Application.RegisterLogCallbackThreaded(null);
		}
	}

	//======================================================================
	// Advertisement
	//======================================================================
	private void InitAdvertiseSDK()
	{
		// Starts the Adjust SDK in the production environment with warning-level logging; SendLtv
		// later reports purchases through AdjustHelper.
		com.adjust.sdk.AdjustConfig config = new com.adjust.sdk.AdjustConfig(
			"YOUR_ADJUST_APP_TOKEN",
			com.adjust.sdk.AdjustEnvironment.Production
		);
		config.setLogLevel(com.adjust.sdk.AdjustLogLevel.Warn);
		
		com.adjust.sdk.Adjust.start(config);
	}

	//======================================================================
	// Method
	//======================================================================
	public void Initialize()
	{
		// Order matters here. AbortAll stops coroutines and pending HTTP and asset-bundle
		// requests, including a running CheckForReSignIn loop, before Reset nulls the models they
		// could write to. The load chain starts only after server configuration succeeds.
		AbortAll();
		Reset();
		SingletonBehaviour<AvatarIconManager>.Instance.Cleanup();

		SetServerConfiguration(() => StartCoroutine(_Initialize()), true);
	}
	
	/// <summary>
	/// Each step is awaited in turn. The environment comes first because the re-sign-in timer
	/// started by sign-in reads environment.sessionInterval. ModernizeData iterates achievement
	/// masters loaded by the step before it. Rank assets and LocalStorage.Update read user, so they
	/// follow ModernizeData.
	/// </summary>
	private IEnumerator _Initialize()
	{
		yield return StartCoroutine(LoadGameEnvironment());
		yield return StartCoroutine(SignInToServer());
		yield return StartCoroutine(LoadCommonAssetsAndMasterData());
		yield return StartCoroutine(ModernizeData());

		SingletonBehaviour<AssetManager>.Instance.ResourcesLoadRankAssets(User.RankLevel);
		LocalStorage.Load();
		LocalStorage.Update();
		
		RegisterNativePlugins();
		
		lastLoggedAt = GameTime.Now;
		
		isReady = true;
	}

	/// <summary>
	/// Puts the controller back into its pre-login state: clears the UI, error status, loading
	/// display, flags and every loaded model. It leaves errorCount, errorWindow and
	/// isServerConfigured untouched.
	/// </summary>
	private void Reset()
	{
		SingletonBehaviour<UIManager>.Instance.Clear();

		currentError = ErrorStatus.None;

		loadingProgress = LoadingProgress.Login;
		loadingString = null;

		isReady = false;
		inPurchase = false;

		user = null;
		environment = null;
		avatars = null;
		facilities = null;
		items = null;
		costumeInventory = null;
		proposals = null;
	}
	
	private void AbortAll()
	{
		// Stops only coroutines started on this behaviour: the load chain, CheckForReSignIn, and
		// the purchase and error-window coroutines.
		StopAllCoroutines();
		
		ZaldeTia.HTTP.AbortAll();
		SingletonBehaviour<AssetBundleLoader>.Instance.AbortAll();
	}
	
	/// <summary>
	/// Authenticates and waits up to 60 seconds for the success callback. That callback also starts
	/// CheckForReSignIn to keep the session renewed. Failures go to OnAuthenticationError.
	/// </summary>
	private IEnumerator SignInToServer()
	{
		loadingProgress = LoadingProgress.Login;
		loadingString = Localization.Get("Loading.GameController.Login");

		bool signin = false;
		Action<ZaldeTia.HTTP> errorCallback = OnAuthenticationError;
		Net.HTTP.Authenticate(
			() => { signin = true; StartCoroutine(CheckForReSignIn()); },
			null,
			null,
			null,
			errorCallback
		);
		yield return new TimeoutWait(this, () => signin, 60.0f).coroutine;
	}
	
	/// <summary>
	/// Checks every 10 seconds and re-authenticates once game time passes the trigger, then sets
	/// the next trigger. Because of the 10-second polling, a trigger 540 s away fires between 540
	/// and 550 s later. The loop runs until AbortAll stops it.
	/// </summary>
	private IEnumerator CheckForReSignIn()
	{
		GameTime triggerTime = CalculateAuthenticationTriggerTime();
		while(true)
		{
			yield return new WaitForSeconds(10.0f);
			
			if(GameTime.Now > triggerTime)
			{
				Action<ZaldeTia.HTTP> errorCallback = OnAuthenticationError;
				Net.HTTP.Authenticate(null, null, null, null, errorCallback);
				triggerTime = CalculateAuthenticationTriggerTime();
			}
		}
	}
	
	/// <summary>
	/// Sets the trigger at 90% of the session interval. For example, a sessionInterval of 600 gives
	/// a trigger 540 seconds from now.
	/// </summary>
	private GameTime CalculateAuthenticationTriggerTime()
	{
		return GameTime.Now + TimeSpan.FromSeconds(environment.sessionInterval * 0.9);
	}
	
	/// <summary>
	/// Clears environment first so the wait only passes on a fresh response. It measures how long
	/// the request took and adds that time to the reported server time. For example, if the server
	/// reports 12:00:00 and the reply arrives 1.5 s after the request, GameTime.BaseTime becomes
	/// 12:00:01.5.
	/// </summary>
	private IEnumerator LoadGameEnvironment()
	{
		environment = null;
		
		DateTime then = DateTime.Now;
		GameEnvironment.Load((GameEnvironment env) => {
			environment = env;
		}, null);
		yield return new TimeoutWait(this, () => (environment != null), 60.0f).coroutine;
		TimeSpan syncOffset = DateTime.Now - then;
		
		GameTime.BaseTime = DateTimeOffset.Parse(environment.serverTime) + syncOffset;
		BaseModel.GameYear = environment.gameYear;
		
		Debug.Log("GAME TIME : " + GameTime.Now);
		Debug.Log("DATETIME SYNC LATENCY : " + syncOffset);
	}
	
	/// <summary>
	/// Starts the master, event and operation loads and the asset-bundle loader together, then
	/// waits up to 60 s. Next it preloads assets (up to 300 s) and predownloads them (up to 600 s).
	/// Only the predownload switches the stage to CommonAsset, because it is the one whose progress
	/// is shown to the player.
	/// </summary>
	private IEnumerator LoadCommonAssetsAndMasterData()
	{
		loadingProgress = LoadingProgress.MasterData;
		loadingString = Localization.Get("Loading.GameController.MasterData");

		Mst.Load();
		Evt.Load();
		Opr.Load();
		
		AssetManager.Progress progress = null;
		
		SingletonBehaviour<AssetBundleLoader>.Instance.Initialize();
		yield return new TimeoutWait(this, () => (Mst.IsReady && Evt.IsReady && SingletonBehaviour<AssetBundleLoader>.Instance.IsReady), 60.0f).coroutine;
		SceneController.Current.OnUpdatedOperationData();

		progress = SingletonBehaviour<AssetManager>.Instance.PreloadAssets();
		if(!progress.IsComplete())
		{
			yield return new TimeoutWait(this, () => progress.IsComplete(), 300.0f).coroutine;
		}

		progress = SingletonBehaviour<AssetManager>.Instance.PredownloadAssets();
		if(!progress.IsComplete())
		{
			loadingProgress = LoadingProgress.CommonAsset;
			// The wait calls this lambda on every check, so the text shows the live count, for
			// example 37 of 120, before reporting completion.
			yield return new TimeoutWait(this, () => {
				loadingString = Localization.Format("Loading.GameController.CommonAsset", progress.loaded, progress.max);
				return progress.IsComplete();
			}, 600.0f).coroutine;
		}
		
		// Waits for the SE database with no timeout. Clearing before adding means only this one
		// additional SEDB stays registered after each reinitialization.
		bool seLoad = false;
		SingletonBehaviour<AssetManager>.Instance.Get<SEDB>("Sounds/SE/SEDB", (SEDB sedb) => {
			SingletonBehaviour<SoundManager>.Instance.ClearAdditionalSEDB();
			SingletonBehaviour<SoundManager>.Instance.AddSEDB(sedb);
			seLoad = true;
		});
		while(!seLoad) yield return null;
	}

	/// <summary>
	/// A single request returns all user-side models. Facilities and proposals are wrapped in new
	/// collections, while the other models are kept as returned. Items and costumes are initialized
	/// after facilities exist because they take the facility collection. FindOrCreate gives the
	/// user one achievement tracker per achievement master and creates any that are missing.
	/// </summary>
	private IEnumerator ModernizeData()
	{
		loadingProgress = LoadingProgress.CommonUserData;
		loadingString = Localization.Get("Loading.GameController.CommonUserData");
		bool modernized = false;
		ModernizeModel.Load((ModernizeModel modernizeModel) => {
			user = modernizeModel.user;
			avatars = modernizeModel.avatars;
			facilities = new FacilityCollection(modernizeModel.facilities);
			items = modernizeModel.items;
			costumeInventory = modernizeModel.costumes;
			proposals = new ProposalCollection(modernizeModel.proposals);

			SingletonBehaviour<TutorialManager>.Instance.Initialize(user);
			items.Initialize(facilities);
			costumeInventory.Initialize(facilities);
			modernized = true;

			foreach(MstAchievement mst in Mst.Instance.mstAchievement)
			{
				user.achievementTrackers.FindOrCreate(mst);
			}
		});
		yield return new TimeoutWait(this, () => modernized, 60.0f).coroutine;
		
		Debug.Log("User ID : " + user.nickname);
	}

	private void InitiateUniRxMainThreadDispatcher()
	{
		// UniRx の Scheduler に Unity上のMainThreadと実行中のスレッドを記憶させる
		// アプリ起動時に最初に一回スケジューラーを起動しておくのが大事
		UniRx.Scheduler.MainThread.Schedule(() => { });
	}
	
	private void RegisterNativePlugins()
	{
		// Skips push-token registration while the tutorial runs; TutorialManager was initialized
		// with the user in ModernizeData.
		if(!SingletonBehaviour<TutorialManager>.Instance.InTutorial)
			SingletonBehaviour<PushNotification>.Instance.RegisterPushToken();
	}
	
	//======================================================================
	// Crystal
	//======================================================================
	private DiamondChargeWindow chargeWindow = null;
	
	public Action<int> OnCrystalRestored;

	/// <summary>
	/// With enough crystals it subtracts nothing itself. It passes ApplyConsumeCrystal to
	/// onConsumed, which deducts when the caller invokes it. Otherwise it opens the charge window
	/// unless one is already open, and onCharged runs when that window closes, whether or not
	/// anything was bought. For example, with Crystal 30 and need 50, the window opens, and a
	/// second call while it is open does nothing.
	/// </summary>
	public void TryConsumeCrystal(int needCrystal, Action<Action<int, Vector3>> onConsumed, Action onCharged)
	{
		if(User.Crystal >= needCrystal)
		{
			if(onConsumed != null) onConsumed(ApplyConsumeCrystal);
		}
		else if(chargeWindow == null)
		{
			chargeWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<DiamondChargeWindow>("DiamondChargeWindow");
			chargeWindow.onWillDisappear = () => {
				chargeWindow = null;
				if(onCharged != null) onCharged();
			};
		}
	}

	/// <summary>
	/// The amount comes from the caller, not from needCrystal. The falling-icon effect is shown
	/// only when an in-game controller exists.
	/// </summary>
	private void ApplyConsumeCrystal(int amount, Vector3 iconPos)
	{
		User.Crystal -= amount;

		if(IngameController.Instance != null)
		{
			SingletonBehaviour<IconLauncher>.Instance.CreateFallCrystalIcon(iconPos, amount);
		}
	}

	//======================================================================
	// In App Purchase
	//======================================================================
	public void BeginPurchase(InAppProduct product, Action<InAppPurchase, int> onSuccess, Action onCancel, Action onPurchaseEnd)
	{
		// Locks the UI and pings the server; PurchaseRoutine starts only from the ping callback
		// and is the one that unlocks.
		SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
		GameEnvironment.Ping((ZaldeTia.HTTP http) => {
			StartCoroutine(PurchaseRoutine(product, onSuccess, onCancel, onPurchaseEnd));
		}, null, true);
	}

	/// <summary>
	/// Waits for one of three outcomes. On success it records the purchase and the total amount,
	/// base plus bonus (100 + 20 gives 120). An error with no HTTP object, or the last callback,
	/// ends without a purchase. An error with an HTTP object shows a retry dialog and keeps
	/// waiting. On success the crystals are credited locally and inPurchase cleared before
	/// onSuccess. Without a purchase, closing the cancel dialog clears inPurchase, and
	/// onPurchaseEnd runs only after that.
	/// </summary>
	private IEnumerator PurchaseRoutine(InAppProduct product, Action<InAppPurchase, int> onSuccess, Action onCancel, Action onPurchaseEnd)
	{
		inPurchase = true;
		bool complete = false;
		InAppPurchase purchase = null;

		int amount = 0;
		InAppPurchase.Purchase(product, (p, a, bonus) => {
			purchase = p;
			SendLtv(purchase);
			amount = a + bonus;
			complete = true;
		},
		http => {
			if(http != null)
			{
				ShowRetryMessage(http);
			}
			else
			{
				complete = true;
			}
		},
		() => {
			complete = true;
		});

		while(!complete)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.5f);		// waiting native window
		SingletonBehaviour<UIManager>.Instance.Unlock();

		if(purchase != null)
		{
			User.Crystal += amount;
			inPurchase = false;
			onSuccess(purchase, amount);
		}
		else
		{
			ShowCancelMessage(onPurchaseEnd);
			onCancel();
		}

		while(inPurchase)
		{
			yield return null;	// waiting callback of ConfirmDialog
		}
		onPurchaseEnd();
	}

	public void SendLtv(InAppPurchase purchase)
	{
		// Products with no master entry or an empty tracking code are not reported; otherwise the
		// master price is sent with the product's code.
		if (purchase == null) return;
		
		MstInAppProduct mst = MstInAppProduct.FindByProductID(purchase.productId);
		
		if(mst != null && mst.AdjustCode != null && mst.AdjustCode != string.Empty)	// タグつけ
		{
			AdjustHelper.TrackEventWithPrice(mst.AdjustCode, mst.price);
		}
	}
	
	private void ShowRetryMessage(ZaldeTia.HTTP http)
	{
		// When the dialog closes, the same failed request is retried with delay 0.001 and an
		// Accept-DateTime header set to the current game time in UTC, in RFC 1123 format ("R").
		ConfirmDialog dialog = ConfirmDialog.Generate(Localization.Get("GameController.Crystal.Error.Message"),
			                                              Localization.Get("GameController.Crystal.Error.Retry"),
			                                              null, null, false);
		dialog.OnDisappeared = () => {
			http.request.SetHeader("Accept-DateTime", GameTime.Now.ToUniversalTime().ToString("R"));
			http.Retry(0.001);
		};
	}
	
	private void ShowCancelMessage(Action onPurchaseEnd)
	{
		ConfirmDialog dialog = ConfirmDialog.Generate(Localization.Get("GameController.Crystal.Cancel.Message"),
		                                                  Localization.Get("GameController.Crystal.Cancel.OK"),
		                                                  null, null, false);
		// Clearing inPurchase here releases PurchaseRoutine's final wait, which then calls
		// onPurchaseEnd.
		dialog.OnDisappeared = () => {
			inPurchase = false;
		};
	}

	//======================================================================
	// Error Handling
	//======================================================================
	private enum ErrorStatus
	{
		/// <summary>
		/// New errors are accepted only in None; any other value blocks further client and server
		/// errors until OnErrorWindowClose resets it.
		/// </summary>
		None,
		Client,
		Server,
		Timeout,
		Maintenance,
		UpgradeRequired,
		Unauthorized,
	}
	
	private ErrorStatus currentError = ErrorStatus.None;
	/// <summary>
	/// Non-null while an error window is shown; _ShowError never opens a second one and drops the
	/// newer text.
	/// </summary>
	private ErrorWindow errorWindow = null;
	/// <summary>
	/// Counts errors across restarts; only ResetErrorCount sets it back to zero, and at
	/// FourceTitleErrorCount a closed window sends the player to the title.
	/// </summary>
	private int errorCount = 0;
	
	public bool IsError
	{
		get{ return currentError != ErrorStatus.None; }
	}

	/// <summary>
	/// Only an Error or Exception logged while no error is active starts the flow. OnError runs
	/// first so that logs raised while handling are ignored. If the message carries a tagged
	/// payload, its errorCode is added to the network-error title and its message is shown.
	/// Otherwise the raw log text is shown. If anything in the outer block throws, the Title scene
	/// is loaded directly.
	/// </summary>
	public void OnClientError(string message, string trace, LogType type)
	{
		if(currentError == ErrorStatus.None && (type == LogType.Error || type == LogType.Exception))
		{
			try
			{
				OnError(ErrorStatus.Client);
				
				ClientErrorToServer.Send(message, trace);

				try
				{
					string json = ErrorHandlingObject.ParseMessage(message);					
					if(json.Length > 0)
					{
						ErrorHandlingObject eho = JsonConvert.DeserializeObject<ErrorHandlingObject>(json);
						ShowError(Localization.Get("ErrorWindow.NetworkError") + eho.errorCode, eho.message + "\n" + trace);
					}
					else
					{
						ShowError(Localization.Get("ErrorWindow.ClientError"), message + "\n" + trace);
					}
				}
				catch
				{
					ShowError(Localization.Get("ErrorWindow.ClientError"), message + "\n" + trace);					
				}
			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
				Application.LoadLevel("Title");
			}
		}
	}


	public void HTTPErrorHandler(ZaldeTia.HTTP http)
	{
		OnServerError(http);
	}
	
	/// <summary>
	/// Maps the response to a status and title. No response means Timeout, 503 means Maintenance,
	/// 426 means UpgradeRequired and 401 means Unauthorized. Any other code means Server, with a
	/// code added to the connection-error title: the conflict code for 409, method-not-allowed for
	/// 405, and the general server-error code otherwise. Only maintenance fills in a message.
	/// </summary>
	public void OnServerError(ZaldeTia.HTTP http)
	{
		if(currentError == ErrorStatus.None)
		{
			try
			{
				HTTPResponse response = http.response;
				
				string title = null;
				string message = string.Empty;

				ErrorStatus err = ErrorStatus.None;

				if(response == null)
				{
					title = Localization.Get("ErrorWindow.Timeout");
					err = ErrorStatus.Timeout;
				}
				else if(response.StatusCode == 503)
				{
					title = Localization.Get("ErrorWindow.Maintenance");
					err = ErrorStatus.Maintenance;

					if(response.DataAsText.Trim() != string.Empty)
					{
						// If the body is not JSON or has no "message" key, the exception reaches
						// the catch below, which loads the Title scene.
						Dictionary<string, string> json = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.DataAsText);
						message = json["message"];
					}
					else
					{
						message = Localization.Get("ErrorWindow.DefaultMaintenanceMessage");
					}
				}
				else if(response.StatusCode == 426)
				{
					title = Localization.Get("Errorwindow.UpgradeRequired");
					err = ErrorStatus.UpgradeRequired;
				}
				else if(response.StatusCode == 401)
				{
					title = Localization.Get("Errorwindow.Unauthorized");
					err = ErrorStatus.Unauthorized;
				}
				else
				{
					int errorCode = (int)ErrorHandlingCode.ServerError;
					title = Localization.Get("ErrorWindow.ConnectionError");

					if(response.StatusCode == 409)		// conflict
					{
						errorCode = (int)ErrorHandlingCode.ServerResponseConflict;
					}
					else if(response.StatusCode == 405)		// body null
					{
						errorCode = (int)ErrorHandlingCode.ServerMethodNotAllowed;
					}

					title += errorCode.ToString();
					err = ErrorStatus.Server;
				}

				OnError(err);
				ShowError(title, message);
			}
			catch(Exception e)
			{
				Debug.Log(e.Message);
				Application.LoadLevel("Title");
			}
		}
	}
	
	/// <summary>
	/// The only place errorCount returns to zero.
	/// </summary>
	public void ResetErrorCount()
	{
		errorCount = 0;
	}
	
	/// <summary>
	/// AbortAll stops this behaviour's coroutines, so callers start ShowError only after this
	/// returns, or the error window coroutine would be stopped too.
	/// </summary>
	private void OnError(ErrorStatus status)
	{
		++errorCount;
		currentError = status;
		AbortAll();
		SceneController.Current.OnError();
	}
	
	private void ShowError(string displayMessage, string detail)
	{
		StartCoroutine(_ShowError(displayMessage, detail));
	}
	
	private IEnumerator _ShowError(string displayMessage, string detail)
	{
		yield return new WaitForSeconds(0.1f);		// wait for pending animation

		// The window type is chosen from currentError when the window is shown, after the delay,
		// not when ShowError was called.
		if(errorWindow == null)
		{
			SceneController.Current.UnlockInput();

			if(currentError == ErrorStatus.Maintenance)
			{
				errorWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<MaintenanceWindow>("MaintenanceWindow");
			}
			else if(currentError == ErrorStatus.UpgradeRequired)
			{
				errorWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<UpgradeWindow>("UpgradeWindow");
			}
			else
			{
				errorWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<ErrorWindow>("ErrorWindow");
			}
			
			errorWindow.SetError(displayMessage, detail);
			errorWindow.OnDisappeared = OnErrorWindowClose;
		}
	}
	
	/// <summary>
	/// Maintenance, upgrade-required, unauthorized, or a fourth error counted since the last
	/// ResetErrorCount send the player to the title; any other error restarts the scene. The state
	/// is cleared before the scene calls so the next scene can raise errors again. Nothing further
	/// happens when already on Title.
	/// </summary>
	public void OnErrorWindowClose()
	{
		bool forceReturnToTitle = false;
		if(currentError == ErrorStatus.Maintenance ||
		   currentError == ErrorStatus.UpgradeRequired ||
		   currentError == ErrorStatus.Unauthorized)
		{
			forceReturnToTitle = true;
		}
		if(errorCount >= FourceTitleErrorCount)
		{
			forceReturnToTitle = true;
		}
		
		currentError = ErrorStatus.None;
		errorWindow = null;
		inPurchase = false;
		
		SceneController.Current.OnErrorRemove();
		if(Application.loadedLevelName != "Title")
		{
			if(forceReturnToTitle)
			{
				SceneController.Current.ReturnToTitle();
			}
			else
			{
				SceneController.Current.Restart();
			}
		}
	}
	
	/// <summary>
	/// Stops everything first. A 428 reply is treated as a device-switch prompt: its body is parsed
	/// and the nested message shown. Any other failure goes through OnServerError, which still
	/// accepts it because this method leaves currentError unchanged.
	/// </summary>
	private void OnAuthenticationError(ZaldeTia.HTTP http)
	{
		SceneController.Current.OnError();
		AbortAll();

		if(http.response != null && http.response.StatusCode == 428)
		{
			ZaldeTia.HTTP.Error error = JsonConvert.DeserializeObject<ZaldeTia.HTTP.Error>(http.response.DataAsText);
			ShowSwitchDeviceDialog(error.error.message);
		}
		else
		{
			OnServerError(http);
		}
	}
	
	/// <summary>
	/// OK locks the UI and re-authenticates with the header X-ACTION set to swap-device. However
	/// the dialog closes, the scene then returns to the title.
	/// </summary>
	private void ShowSwitchDeviceDialog(string message)
	{
		string ok     = Localization.Get("AuthenticationSwitchDevice.OK");
		string cancel = Localization.Get("AuthenticationSwitchDevice.Cancel");

		SceneController.Current.UnlockInput();
		ConfirmDialog dialog = ConfirmDialog.Generate(message, ok, cancel);
		dialog.onOK = delegate(ConfirmDialog d){
			SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
			Action<ZaldeTia.HTTP> headerCallback = delegate(ZaldeTia.HTTP http){
				http.request.SetHeader("X-ACTION", "swap-device");
			};
			Action<ZaldeTia.HTTP> errorCallback = delegate(ZaldeTia.HTTP http){
				SingletonBehaviour<UIManager>.Instance.Unlock();
			};
			Net.HTTP.Authenticate(null, null, headerCallback, errorCallback, null);
		};
		dialog.OnDisappeared = ()=>{
			SceneController.Current.ReturnToTitle();
		};
	}

	//======================================================================
	// LocalStorage
	//======================================================================
	public class LocalStorage
	{
		/// <summary>
		/// Business and balloon data are saved and loaded only while their events exist, but Clear
		/// clears all eight storages regardless.
		/// </summary>
		public static void Save()
		{
			AvatarStorage.Save();
			ProposalStorage.Save();
			FacilityStorage.Save();
			ShopStorage.Save();
			RecipeStorage.Save();
			UserStorage.Save();
			if(EvtBusiness.Exist) BusinessStorage.Save();
			if(EvtBalloon.Exist) BalloonStorage.Save();
		}

		public static void Load()
		{
			AvatarStorage.Load();
			ProposalStorage.Load();
			FacilityStorage.Load();
			ShopStorage.Load();
			RecipeStorage.Load();
			UserStorage.Load();
			if(EvtBusiness.Exist) BusinessStorage.Load();
			if(EvtBalloon.Exist) BalloonStorage.Load();
		}

		public static void Clear()
		{
			AvatarStorage.Clear(true);
			ProposalStorage.Clear(true);
			FacilityStorage.Clear(true);
			ShopStorage.Clear(true);
			RecipeStorage.Clear(true);
			UserStorage.Clear(true);
			BusinessStorage.Clear(true);
			BalloonStorage.Clear(true);
		}

		/// <summary>
		/// Copies the controller's current models into storage. It dereferences user.Level, so it
		/// must run after ModernizeData has set the user.
		/// </summary>
		public static void Update()
		{
			UserModel user = SingletonBehaviour<GameController>.Instance.User;
			AvatarCollection avatars = SingletonBehaviour<GameController>.Instance.Avatars;
			ProposalCollection proposals = SingletonBehaviour<GameController>.Instance.Proposals;
			FacilityCollection facilities = SingletonBehaviour<GameController>.Instance.Facilities;
			
			UserStorage.Update(user);
			AvatarStorage.Update(avatars);
			ProposalStorage.Update(proposals);
			FacilityStorage.Update(facilities);
			ShopStorage.Update(facilities, user.Level);
			RecipeStorage.Update(user.Level);
		}
	}
}

/// <summary>
/// Carries an error code inside a log message. ToErrorCodeJsonString wraps the JSON in tags, and
/// ParseMessage pulls it back out for OnClientError to deserialize.
/// </summary>
public class ErrorHandlingObject
{
	public int errorCode;
	public string message;

	public ErrorHandlingObject(){}

	public ErrorHandlingObject(ErrorHandlingCode errorCode, string message)
	{
		this.errorCode = (int)errorCode;
		this.message = message;
	}
	
	public ErrorHandlingObject(int errorCode, string message)
	{
		this.errorCode = errorCode;
		this.message = message;
	}

	public string ToErrorCodeJsonString()
	{
		// For example, code 12 with message "x" gives
		// <TugumeClientError>{"errorCode":12,"message":"x"}</TugumeClientError>, with fields in
		// declaration order.
		return string.Format("<TugumeClientError>{0}</TugumeClientError>", JsonConvert.SerializeObject(this));
	}

	public static string ParseMessage(string message)
	{
		// The lazy group takes only the first tagged section. Because "." does not match newlines,
		// a payload that spans lines is not found and an empty string is returned, which
		// OnClientError treats as a plain client error.
		Regex regex = new Regex("<TugumeClientError>(?<message>.*?)</TugumeClientError>");
		
		if(regex.IsMatch(message))
		{
			Match results = regex.Match(message);
			return results.Groups["message"].Value;
		}

		return string.Empty;
	}
}
