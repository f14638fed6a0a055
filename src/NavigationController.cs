/*
 * Keeps an ordered list of BaseUI screens as a stack, with the last entry on top, and opens,
 * closes, suspends or resumes them as they are pushed and popped. Each pushed UI gets its
 * navigation field pointed back at this controller. Back uses that link to pop the deepest top UI
 * from whichever controller owns it, reaching nested controllers through each top UI's
 * localNavigation. The OnPushUI and OnPopUI callbacks report each add and removal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// UINavigationControllerじゃないので注意
/// </summary>
public class NavigationController
{
	public enum NavigationType
	{
		/// <summary>
		/// スタック
		/// </summary>
		Stack,

		/// <summary>
		/// 切り替え
		/// </summary>
		Switch,
	}

	/// <summary>
	/// ローカル階層の所属元
	/// </summary>
	private BaseUI baseUI;

	/// <summary>
	/// ナビゲーションの種類
	/// </summary>
	private NavigationController.NavigationType navigationType;

	/// <summary>
	/// UIのリスト
	/// </summary>
	private System.Collections.Generic.List<BaseUI> uis = new List<BaseUI>();

	public NavigationController(BaseUI baseUI = null, NavigationController.NavigationType navigationType = NavigationController.NavigationType.Stack)
	{
		this.baseUI = baseUI;
		this.navigationType = navigationType;
	}

	/// <summary>
	/// ローカル階層の所属元
	/// </summary>
	public BaseUI BaseUI
	{
		get { return this.baseUI; }
	}

	/// <summary>
	/// UIのリスト
	/// </summary>
	public List<BaseUI> UIs
	{
		get { return this.uis; }
	}

	/// <summary>
	/// スタックの一番上
	/// </summary>
	public BaseUI TopUI
	{
		get
		{
			if (uis.Count == 0) { return null; }
			return uis[uis.Count - 1];
		}
	}

	/// <summary>
	/// スタックの一番下
	/// </summary>
	public BaseUI RootUI
	{
		get
		{
			if (uis.Count == 0) { return null; }
			return uis[0];
		}
	}

	/// <summary>
	/// 親階層も含め一番上のUIを取得
	/// </summary>
	public BaseUI AllTopUI
	{
		get { return SearchAllTopUI(); }
	}

	/// <summary>
	/// UIの数取得
	/// </summary>
	public int Count
	{
		get { return this.uis.Count; }
	}

	#region プッシュ＆ポップ処理

	/// <summary>
	/// 既存UIスタックにプッシュ
	/// </summary>
	public void PushUI(BaseUI ui, bool animation = true)
	{
		// Pushing a UI that is already in the list does nothing, so a screen is never stacked
		// twice and never opened again.
		if (UIs.Contains(ui)) { return; }
		if (navigationType == NavigationType.Switch)
		{
			// In Switch mode only the newest screen stays shown, so the current top is suspended
			// before the new one is added.
			if (TopUI != null) { TopUI.Suspend(animation); }
		}
		uis.Add(ui);
		ui.navigation = this;
		ui.Open(animation);

		if (this.OnPushUI != null)
		{
			this.OnPushUI(ui);
		}
	}

	/// <summary>
	/// 既存UIスタックからポップ
	/// </summary>
	public void PopUI(bool animation = true)
	{
		if (Count == 0) { return; }
		var ui = this.TopUI;

		if (ui == null)
		{
			uis.RemoveAt(this.Count - 1);
			return;
		}

		// RemoveUI runs before Close, so the UI has already left the list and OnPopUI has fired,
		// and the TopUI read below is the screen underneath.
		RemoveUI(ui);
		ui.Close(animation);

		if (navigationType == NavigationType.Switch)
		{
			// 切り替えの場合は下層UIのアニメーションもかける。
			if (TopUI != null) { TopUI.Resume(animation); }
		}
	}

	/// <summary>
	/// スタックからUI削除（※アニメーションフラグは機能しない）
	/// </summary>
	public void RemoveUI(BaseUI ui)
	{
		// LastIndexOf finds the occurrence nearest the top. A UI that is not in the list is
		// ignored and fires no callback.
		int index = this.uis.LastIndexOf(ui);
		if (index == -1) { return; }
		ui.navigation = null;
		this.uis.RemoveAt(index);

		if (this.OnPopUI != null)
		{
			this.OnPopUI(ui);
		}
	}

	#endregion

	/// <summary>
	/// 親階層も含めて一番上のUIを閉じる。スタックに何もなくても閉じられないだけでエラーは出ない。
	/// </summary>
	public void Back(bool animation = true)
	{
		var ui = SearchAllTopUI();
		// Popping through ui.navigation closes the UI in the controller that owns it, nested or
		// not; a UI that is still animating is left alone.
		if (ui != null && ui.IsAnimating == false) { ui.navigation.PopUI(animation); }
	}

	/// <summary>
	/// 親階層も含めて一番上のUIを取得
	/// </summary>
	private BaseUI SearchAllTopUI()
	{
		if (this.TopUI == null) { return null; }
		// Descends only when the nested controller holds two or more UIs. For example, if the top
		// window's local stack is [A, B], the result is B; if it is just [A], the window itself is
		// returned.
		if (TopUI.localNavigation != null && TopUI.localNavigation.Count > 1) { return TopUI.localNavigation.SearchAllTopUI(); }
		return TopUI;
	}

	/// <summary>
	/// UIオープン時の処理
	/// </summary>
	public System.Action<BaseUI> OnPushUI;

	/// <summary>
	/// UIクローズ時の処理
	/// </summary>
	public System.Action<BaseUI> OnPopUI;
}
