/*
 * A singleton that owns the root NavigationController and creates screens from the prefabs listed
 * in a UIDB asset, placing them under the UI camera object. PresentUI builds a screen through
 * GenerateUI and pushes it, and the controller's push and pop callbacks are forwarded to OnUIOpen
 * and OnUIClose. Update sends the Escape key to the topmost screen across nested controllers, or
 * to the current scene when no screen is open. It also keeps a single screen lock and offers
 * camera coordinate conversions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/// <summary>
/// UI管理
/// </summary>
public class UIManager : SingletonBehaviour<UIManager>
{
	/// <summary>
	/// UIデータベースアセット
	/// </summary>
	[SerializeField]
	UIDB uidb;

	public NavigationController RootNavigationController { get { return this.navigationController; } }

	/// <summary>
	/// 階層コントローラー
	/// </summary>
	NavigationController navigationController;

	/// <summary>
	/// 画面ロック
	/// </summary>
	ScreenLock screenLock;

	/// <summary>
	/// UIの数取得
	/// </summary>
	public int UICount
	{
		get { return navigationController.Count; }
	}

	/// <summary>
	/// UIカメラ取得
	/// </summary>
	public Camera Camera
	{
		get { return UICamera.mainCamera; }
	}

	#region 初期化
	/// <summary>
	/// UIマネージャー
	/// </summary>
	public override void SingleAwake()
	{
		// The root controller has no owner UI and uses Stack mode, so opening a screen does not
		// suspend the ones beneath it.
		navigationController = new NavigationController(null, NavigationController.NavigationType.Stack);
		navigationController.OnPushUI = OnPushUI;
		navigationController.OnPopUI = OnPopUI;
	}

	/// <summary>
	/// UIオープン時の処理
	/// </summary>
	void OnPushUI(BaseUI baseUI)
	{
		if (this.OnUIOpen != null) { this.OnUIOpen(baseUI); }
	}

	/// <summary>
	/// UIクローズ時の処理
	/// </summary>
	void OnPopUI(BaseUI baseUI)
	{
		if (this.OnUIClose != null) { this.OnUIClose(baseUI); }
	}


	/// <summary>
	/// UIオープン時の処理
	/// </summary>
	public Action<BaseUI> OnUIOpen;

	/// <summary>
	/// UIクローズ時の処理
	/// </summary>
	public Action<BaseUI> OnUIClose;

	/// <summary>
	/// UI全閉じ
	/// </summary>
	public void CloseAllUI()
	{
		// UIがなくなったら抜ける
		while (UICount > 0) { navigationController.PopUI(); }
	}

	/// <summary>
	/// クリア処理
	/// </summary>
	public void Clear()
	{
		// Destroys each UI object directly, without Close or pop callbacks, then empties the list
		// and drops all subscribers. Null entries are skipped.
		foreach (var ui in navigationController.UIs)
		{
			if (ui != null) { Destroy(ui.gameObject); }
		}
		Unlock();
		navigationController.UIs.Clear();
		OnUIOpen = null;
		OnUIClose = null;
	}
	#endregion

	#region アンドロイドバック

	void Update()
	{
		//---------------------
		// バックキーを押した時
		//---------------------
		if (Input.GetKeyDown(KeyCode.Escape) && CanAndroidBack())
		{
			// AllTopUI returns the innermost top screen of nested window stacks, so Escape reaches
			// that screen rather than the outer window.
			var ui = navigationController.AllTopUI;
            if (ui != null)
            {
                ui.Escape(true);
            } else {
                SceneController.Current.Escape();   
            }
		}
	}

	/// <summary>
	/// アンドロイドバック可能かチェック
	/// </summary>
	bool CanAndroidBack()
	{
		// Escape is ignored until the scene reports it has loaded, and while its input is locked.
		if (SceneController.Current.Loaded == false) { return false; }
		if (SceneController.Current.IsInputLocked) { return false; }

		// UIロック中は受け付けない
		if (screenLock != null) { return false; }

		return true;
	}
	#endregion

	/// <summary>
	/// UIを開く
	/// </summary>
	public BaseUI PresentUI(string name)
	{
        return this.PresentUI<BaseUI>(name);
    }

	/// <summary>
	/// UIを開く
	/// </summary>
	public T PresentUI<T>(string name) where T : BaseUI
	{
		var ui = this.GenerateUI<T>(name);
		this.navigationController.PushUI(ui);
		return ui;
	}

	/// <summary>
	/// UIを開く
	/// </summary>
	public void PresentUI<T>(string name, Action<T> willOpen ) where T : BaseUI
	{
		var ui = this.GenerateUI<T>(name);
		// willOpen runs after the UI is created but before PushUI calls Open, so any setup done
		// there is in place when the screen opens.
		if ( willOpen != null ) { willOpen(ui); }
		this.navigationController.PushUI(ui);
	}


	/// <summary>
	/// UIを生成(開かない)
	/// </summary>
	public BaseUI GenerateUI(string name)
	{
        return this.GenerateUI<BaseUI>(name);
    }

	/// <summary>
	/// UIを生成(開かない)
	/// </summary>
	public T GenerateUI<T>(string name) where T : BaseUI
	{
		// An unknown name makes uidb.Find log an error and return null; the GameObject overload
		// then logs again and returns null.
		var prefab = uidb.Find(name);
		return this.GenerateUI<T>(prefab);
	}

	/// <summary>
	/// UIを生成(開かない)
	/// </summary>
	public T GenerateUI<T>(Prefab prefab) where T : BaseUI
	{
		return this.GenerateUI<T>((GameObject)prefab);
	}

	/// <summary>
	/// UIを生成(開かない)
	/// </summary>
	public T GenerateUI<T>(GameObject prefab) where T : BaseUI
	{
		if (prefab == null)
		{
			Debug.LogError("UI Prefab is not found.");
			return null;
		}

		// New screens are parented to the UI camera's GameObject. The result is null if the prefab
		// has no T component.
		var o = Util.InstantiateTo(Camera.gameObject, prefab);
		T ui = o.GetComponent<T>();
		return ui;
	}

	#region サブ機能系
	/// <summary>
	/// ローディングアイコンを親オブジェクトにコピー
	/// </summary>
	public LoadingIcon CopyLoadingIconTo(GameObject parent, int depth = 100)
	{
		var iconObj = Util.InstantiateTo(parent, SingletonBehaviour<SharedPrefab>.Instance.Find("LoadingIcon"));
		var icon = iconObj.GetComponent<LoadingIcon>();
		icon.Initialize(depth);
		return icon;
	}

	/// <summary>
	/// 画面ロックロックする種類
	/// </summary>
	public enum LockType
	{
		/// <summary>
		/// ノーマル
		/// </summary>
		Normal,

		/// <summary>
		/// 透明
		/// </summary>
		Transparent,
	}


	/// <summary>
	/// 画面ロック
	/// </summary>
	public void Lock(LockType type = LockType.Normal)
	{
		// Only one lock exists at a time, so a second Lock call of either type is ignored until
		// Unlock runs.
		if (screenLock != null) { return; }

		switch (type)
		{
			case LockType.Normal:
				// Lock screens are generated but not pushed, so they stay out of the navigation
				// stack and are not counted in UICount.
				screenLock = this.GenerateUI<ScreenLock>("ScreenLock");
				break;
			case LockType.Transparent:
				screenLock = this.GenerateUI<ScreenLock>("ScreenLockTransparent");
				break;
		}

	}

	/// <summary>
	/// 画面ロック解除
	/// </summary>
	public void Unlock()
	{
		if (screenLock == null) { return; }
		screenLock.Close();
		screenLock = null;
	}

	/// <summary>
	/// ロック画面を押したときの処理
	/// </summary>
	public Action OnTapScreenLock { set { if (screenLock == null) { return; } screenLock.onTap = value; } }

	#endregion

	#region ポジション
	/// <summary>
	/// ローカル位置からスクリーン位置に変換
	/// </summary>
	static Vector3 ConvertLocalPosToScreenPos(Transform target, Vector3 vec)
	{
		vec = target.TransformPoint(vec);
		vec = SingletonBehaviour<UIManager>.Instance.Camera.WorldToScreenPoint(vec);
		return vec;
	}
	/// <summary>
	/// 指定しだオフセットNGUIオフセットに変換
	/// </summary>
	static Vector3 ConvertToNGUIOffset(Vector3 offset, Camera targetCamera = null)
	{
		var v = targetCamera != null ? targetCamera.WorldToScreenPoint(offset) : offset;
		var UIcam = SingletonBehaviour<UIManager>.Instance.Camera;
		var worldPos = UIcam.ScreenToWorldPoint(v);
		// Subtracting the world point of the screen origin turns a screen position into a
		// world-space displacement. Without targetCamera, offset is treated as already being in
		// screen pixels.
		return worldPos - UIcam.ScreenToWorldPoint(Vector3.zero);
	}

	/// <summary>
	/// ローカル座標をワールド座標に変換
	/// </summary>
	public static Vector3 ConvertNGUILocalToNGUIWorld(Transform target)
	{
		Vector3 v = SingletonBehaviour<UIManager>.Instance.Camera.WorldToScreenPoint(target.position);
		return SingletonBehaviour<UIManager>.Instance.Camera.ScreenToWorldPoint(v);
	}

    /// <summary>
    /// ワールド位置をスクリーン位置に変換
    /// </summary>
    public static Vector3 WorldToScreenPoint(Vector3 pos)
    {
        return SingletonBehaviour<UIManager>.Instance.Camera.WorldToScreenPoint(pos);
    }

	#endregion
}
