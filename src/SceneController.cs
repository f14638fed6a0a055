/*
 * Base for the scene controllers: Awake registers the instance as the static current controller,
 * installs a gesture filter that ignores touches on NGUI, and runs a loading coroutine. That
 * coroutine locks input, initializes GameController when it is not ready or a relogin is
 * requested, runs the subclass LoadSceneRoutine, fades the loading screen, then unlocks input and
 * calls OnSceneLoaded. MoveScene drops calls during errors or a running move, fades out, clears UI
 * and loads the next level asynchronously. Rank categories are also mapped to BGM paths.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ゲームシーンのベースを行うコントローラ
/// </summary>
public abstract class SceneController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it points at the most recently awakened controller; subclass Instance
    /// properties cast it and ReturnToTitle moves through it.
    /// </summary>
    private static SceneController current;
    /// <summary>
    /// Written in AsyncSceneLoad just before the next level starts loading, so in the new scene it
    /// names the scene that was left.
    /// </summary>
    private static string previousSceneName;
    /// <summary>
    /// When true, the next InitializeScene reruns GameController.Initialize even if it is ready; it
    /// is reset to false once GameController reports ready again.
    /// </summary>
    public static bool shouldRelogin = false;

    public static SceneController Current { get { return current; } }

    public static string PreviousSceneName { get { return SceneController.previousSceneName; } }

    /// <summary>
    /// Layers hit-tested by ShouldProcessTouch; a ray hitting any of them keeps FingerGestures from
    /// handling that touch.
    /// </summary>
    [SerializeField]
    private LayerMask NGUILayer;

    [SerializeField]
    private Prefab loadingPrefab;

    /// <summary>
    /// Assigned in SetupGlobalTouchFilter; LockInput, UnlockInput and ShouldProcessTouch all
    /// dereference it, so it must be found before InitializeScene starts.
    /// </summary>
    private UICamera NGUICamera;

    protected bool loaded;

    /// <summary>
    /// ローディング
    /// </summary>
    protected ScenesLoading scenesLoading;

    protected bool movingScene;

    /// <summary>
    /// Order matters: StartCoroutine runs InitializeScene up to its first yield at once, so
    /// NGUICamera and scenesLoading must already be set when it calls LockInput and checks the
    /// loading screen.
    /// </summary>
    protected virtual void Awake()
    {
        current = this;

        SetupGlobalTouchFilter();

        if (loadingPrefab.gameObject != null)
        {
            this.scenesLoading = SingletonBehaviour<UIManager>.Instance.GenerateUI<ScenesLoading>(this.loadingPrefab);
        }

        StartCoroutine(this.InitializeScene());
    }

    public bool Loaded { get { return this.loaded; } }

    protected virtual bool ShouldRelogin()
    {
        return shouldRelogin;
    }

    protected virtual IEnumerator InitializeScene()
    {
        if (this.scenesLoading != null)
        {
            this.scenesLoading.gameObject.SetActive(true);
        }

        LockInput();

        yield return null;

        // Example: if GameController reports 5 loading steps and ProgressCount is 1, the bar is
        // sized to 6 and LoadSceneRoutine receives 5 as its elapsed count; without initialization
        // it stays 0.
        int gameControllerProgressCount = 0;
        if (SingletonBehaviour<GameController>.Instance.IsReady == false || ShouldRelogin())
        {
            if (this.scenesLoading != null)
            {
                gameControllerProgressCount = SingletonBehaviour<GameController>.Instance.LoadingProgressCount;
                int count = gameControllerProgressCount + ProgressCount;
                this.scenesLoading.SetProgressCount(count);
            }

            SingletonBehaviour<GameController>.Instance.Initialize();

            while (SingletonBehaviour<GameController>.Instance.IsReady == false)
            {
                if (this.scenesLoading != null)
                {
                    int progress = SingletonBehaviour<GameController>.Instance.CurrentLoadingProgress;
                    string text = SingletonBehaviour<GameController>.Instance.LoadingString;
                    this.scenesLoading.SetProgress(progress, text, false);
                }
                yield return null;
            }

            shouldRelogin = false;
        }
        else if (this.scenesLoading != null)
        {
            gameControllerProgressCount = 0;
            this.scenesLoading.SetProgressCount(ProgressCount);
        }

        yield return StartCoroutine(LoadSceneRoutine(gameControllerProgressCount));

        if (this.scenesLoading != null)
        {
            int count = gameControllerProgressCount + ProgressCount;
            this.scenesLoading.SetProgress(count, string.Empty, false);
        }

        // On a GameController error the routine stops here, so input stays locked, loaded stays
        // false and OnSceneLoaded is not called.
        if (SingletonBehaviour<GameController>.Instance.IsError)
        {
            yield break;
        }

        if (this.scenesLoading != null)
        {
            yield return StartCoroutine(this.scenesLoading.Transit(true));
        }

        UnlockInput();

        // フラグを立てる
        this.loaded = true;

        // エラーカウントのリセット
        SingletonBehaviour<GameController>.Instance.ResetErrorCount();

        this.OnSceneLoaded();
    }

    protected virtual int ProgressCount { get { return 1; } }

    protected virtual IEnumerator LoadSceneRoutine(int elapsedCount)
    {
        yield break;
    }

    protected virtual void OnSceneLoaded()
    {
    }

    protected virtual void OnStartMoveNextScene()
    {
    }

    protected virtual void OnStartLoadNextScene()
    {
    }

    protected virtual IEnumerator WaitForSceneMove()
    {
        yield break;
    }

    /// <summary>
    /// Casts a ray from the UI camera through the touch position; the touch goes to FingerGestures
    /// only if nothing on NGUILayer is hit.
    /// </summary>
    private bool ShouldProcessTouch(int fingerIndex, Vector2 position)
    {
        Ray uiRay = NGUICamera.camera.ScreenPointToRay(position);

        // NGUIにヒットしたらタッチ操作とみなさない
        return !Physics.Raycast(uiRay, float.PositiveInfinity, NGUILayer);
    }

    /// <summary>
    /// FingerGestureのタッチ判定を設定します。
    /// </summary>
    private void SetupGlobalTouchFilter()
    {
        //現状UICameraがシーンに1つしか配置されない仕様なためこのようにしています。
        NGUICamera = UICamera.FindCameraForLayer(8);
        // The filter is static, so it belongs to whichever controller awoke last, and OnDestroy
        // sets it back to null.
        FingerGestures.GlobalTouchFilter = ShouldProcessTouch;
    }

    /// <summary>
    /// 入力をブロックします。
    /// </summary>
    public void LockInput()
    {
        Debug.Log("LockInput.");

        // Both the FingerGestures object and NGUI mouse and touch are disabled, so neither
        // gestures nor UI clicks get through until UnlockInput.
        IsInputLocked = true;

        FingerGestures.Instance.gameObject.SetActive(false);

        NGUICamera.useMouse = false;
        NGUICamera.useTouch = false;
    }

    /// <summary>
    /// 入力を復帰する。
    /// </summary>
    public void UnlockInput()
    {
        Debug.Log("UnlockInput.");

        IsInputLocked = false;

        FingerGestures.Instance.gameObject.SetActive(true);

        NGUICamera.useMouse = true;
        NGUICamera.useTouch = true;
    }

    public bool IsInputLocked { get; private set; }
    //----------------------------------------------------

    //シーン遷移の関数ここから
    public void MoveScene(string loadScene)
    {
        // Calls during an error or while a move is running are dropped; movingScene is cleared
        // after the level load completes or when an error halts the move.
        if (SingletonBehaviour<GameController>.Instance.IsError)
        {
            return;
        }

        if (movingScene)
        {
            return;
        }

        // Set before the coroutine starts so a second call in the same frame is already rejected.
        movingScene = true;

        StartCoroutine(AsyncSceneLoad(loadScene));
    }

    /// <summary>
    /// シーン移動処理
    /// </summary>
    /// <param name="loadScene"></param>
    /// <returns></returns>
    protected IEnumerator AsyncSceneLoad(string loadScene)
    {
        // This hook runs before input is locked and the screen fades; OnStartLoadNextScene runs
        // later, after WaitForSceneMove and before UI is cleared.
        this.OnStartMoveNextScene();

        this.LockInput();

        SingletonBehaviour<UIManager>.Instance.Unlock();

        // ロード画面
        if (loadScene == "Title")
        {
            // Moving to Title fades through a newly generated black screen instead of the scene's
            // loading screen.
            ScreenTransition blackScreen = SingletonBehaviour<UIManager>.Instance.GenerateUI<ScreenTransition>("BlackScreen");
            yield return StartCoroutine(blackScreen.Transit(false));
        }
        else if (this.scenesLoading != null)
        {
            yield return StartCoroutine(this.scenesLoading.Transit(false));
        }

        yield return StartCoroutine(WaitForSceneMove());

        this.OnStartLoadNextScene();

        // UIの解放（許可されていないもの)
        SingletonBehaviour<UIManager>.Instance.Clear();

        // 現在リリースカウンタに達していないキャッシュしているアセットを保管する
        SingletonBehaviour<AssetManager>.Instance.RetainReleaseCountCacheAssets();

        // 現在のシーン名
        previousSceneName = Application.loadedLevelName;

        // The previous scene name is captured first, because Application.loadedLevelName changes
        // once the new level is loaded.
        AsyncOperation async = Application.LoadLevelAsync(loadScene);
        yield return async;

        movingScene = false;

        yield break;
    }

    /// <summary>
    /// シーンをリスタートさせます。
    /// </summary>
    public void Restart()
    {
        MoveScene(Application.loadedLevelName);
    }

    public void ReturnToTitle()
    {
        // Goes through the static Current controller rather than this instance, after resetting
        // IngameController's visit state.
        IngameController.ResetVisit();
        SceneController.Current.MoveScene("Title");
    }

    /// <summary>
    /// Removes the static touch filter installed in Awake and calls HTTP.AbortAll when this
    /// controller is destroyed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // GlobalTouchFilterの解除
        FingerGestures.GlobalTouchFilter = null;

        // HTTPのキャンセル
        ZaldeTia.HTTP.AbortAll();
    }

    public virtual void OnError()
    {
        // Stopping all coroutines can halt AsyncSceneLoad midway, so movingScene is reset here;
        // otherwise every later MoveScene would be ignored.
        StopAllCoroutines();
        movingScene = false;
    }

    public virtual void OnErrorRemove()
    {
    }

    public virtual void OnUpdatedOperationData()
    {
    }

    public virtual void Escape()
    {
    }

    public void PlayBGMWithUserRank(int userRank)
    {
        string bgmPath = GetBGMPath(userRank);
        // An empty path comes from an unknown rank level or category, and the current BGM is then
        // left unchanged.
        if (bgmPath == string.Empty)
        {
            return;
        }

        SingletonBehaviour<BgmManager>.Instance.Play(bgmPath, true, true);
    }

    public string GetBGMPath(int userRank)
    {
        MstRank mstRank = MstRank.FindByRankLevel(userRank);
        if (mstRank == null)
        {
            return string.Empty;
        }

        string bgmPath = string.Empty;

        // Each rank category maps to one resource path; for example a rank whose category is
        // Middle yields Sounds/BGM/RYOUKA.
        switch (mstRank.Category)
        {
            // 貧民
            case RankCategory.Under:
            {
                bgmPath = "Sounds/BGM/HINKA";
                break;
            }

            // 庶民
            case RankCategory.Lower:
            {
                bgmPath = "Sounds/BGM/SHOMIN";
                break;
            }

            // 良家
            case RankCategory.Middle:
            {
                bgmPath = "Sounds/BGM/RYOUKA";
                break;
            }

            // 富豪
            case RankCategory.Upper:
            {
                bgmPath = "Sounds/BGM/FUGOU";
                break;
            }

            // 名家
            case RankCategory.Rich:
            {
                bgmPath = "Sounds/BGM/MEIKA";
                break;
            }

            // 子爵
            case RankCategory.Viscount:
            {
                // 貴族はカテゴリが同じなので同一のBGM
                bgmPath = "Sounds/BGM/SHISHAKU";
                break;
            }

            // 公爵
            case RankCategory.Royal:
            {
                bgmPath = "Sounds/BGM/KOUSHAKU";
                break;
            }
            
            // 王家
            case RankCategory.King:
            {
                bgmPath = "Sounds/BGM/OUKE";
                break;
            }

            default:
            {
                // An unlisted category logs an error and returns an empty path, which
                // PlayBGMWithUserRank treats as no change.
                Debug.LogError("BGM does not found. : " + mstRank.Category);
                return string.Empty;
            }
        }

        return bgmPath;
    }
};
