/*
 * Base behaviour for NGUI screens that open and close through an Animator with Shown and Hidden
 * states. Open, Close, Suspend and Resume go through Show or Hide. These raise a lock panel over
 * MainPanel and then either fire an animator trigger or jump straight to the state. The
 * AnimatorEventHandler reports when Shown or Hidden is reached, which leads to OnAppear or
 * OnDisappear. OnAppear lifts the lock and re-enables the buttons. OnDisappear then destroys the
 * object, deactivates it or leaves it as it is, depending on closeAction. Without an Animator,
 * both callbacks run at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseUI : MonoBehaviour
{
	public enum CloseType
	{
		Destroy,
		Disable,
		None
	}

	public bool disableBackButton = true;

	private int baseDepth;

	private static readonly string showStateName = "Base Layer.Shown";

	private static readonly string hideStateName = "Base Layer.Hidden";

	private static readonly int showState = Animator.StringToHash(showStateName);

	private static readonly int hideState = Animator.StringToHash(hideStateName);

	protected static readonly string showTrigger = "show";

	protected static readonly string hideTrigger = "hide";

	protected static readonly string suspendTrigger = "suspend";

	protected static readonly string resumeTrigger = "resume";

	private Animator animator;

	private AnimatorEventHandler eventHandler;

	private bool temporaryClose;

	private bool isAnimating;

	protected UIPanel mainPanel;

	protected UIPanel lockPanel;

	public NavigationController navigation;

	public NavigationController localNavigation;

	public CloseType closeAction;

	public Action OnAppeared;

	public Action OnDisappeared;

	public bool openOnAwake;

	public bool dontActiveFalseOnAwake;

	[SerializeField]
	protected List<UIButton> lockButtons;

	/// <summary>
	/// Unity's overloaded equality makes this true once the object has been destroyed, even while a
	/// C# reference to it is still held.
	/// </summary>
	public bool AlreadyDestroyed()
	{
		return this == null;
	}

	/// <summary>
	/// Locks the buttons and, unless dontActiveFalseOnAwake is set, deactivates the object; with
	/// openOnAwake, Open then reactivates it.
	/// </summary>
	public virtual void Awake()
	{
		Transform mainPanelTransform = base.transform.Find("MainPanel");
		if (mainPanelTransform != null)
		{
			mainPanel = mainPanelTransform.GetComponent<UIPanel>();
		}
		if (mainPanel == null)
		{
			Debug.LogWarning(base.gameObject.name + " does not have 'MainPanel'.");
		}
		LockButtons();
		if (!dontActiveFalseOnAwake)
		{
			base.gameObject.SetActive(false);
		}
		if (openOnAwake)
		{
			Open();
		}
	}

	public UIPanel MainPanel
	{
		get
		{
			return mainPanel;
		}
	}

	public int BaseDepth
	{
		get
		{
			return baseDepth;
		}
		set
		{
			// Every panel in the hierarchy is moved by the difference, so their relative order is
			// kept; for example, going from 10 to 15 moves a panel at depth 12 to 17.
			int num = value - baseDepth;
			baseDepth = value;
			List<UIPanel> allComponents = Util.GetAllComponents<UIPanel>(base.gameObject);
			foreach (UIPanel item in allComponents)
			{
				item.depth = item.depth + num;
			}
		}
	}

	public int MaxDepth
	{
		get
		{
			// The maximum starts at 0, so a hierarchy with only negative depths reports 0.
			int result = 0;
			List<UIPanel> allComponents = Util.GetAllComponents<UIPanel>(base.gameObject);
			foreach (UIPanel item in allComponents)
			{
				if (result < item.depth)
				{
					result = item.depth;
				}
			}
			return result;
		}
	}

	public int BaseRenderQueue
	{
		get
		{
			return mainPanel.startingRenderQueue;
		}
		set
		{
			mainPanel.renderQueue = UIPanel.RenderQueue.StartAt;
			mainPanel.startingRenderQueue = value;
		}
	}

	public List<UIButton> LockButtonsList
	{
		get
		{
			return lockButtons;
		}
	}

	/// <summary>
	/// Each read fetches the components again, adds an AnimatorEventHandler if the Animator has
	/// none, and hooks OnStateChanged into it. It also refreshes the animator and eventHandler
	/// fields, which is why callers read it before using those fields. It returns null when there
	/// is no Animator.
	/// </summary>
	private Animator Animator
	{
		get
		{
			animator = GetComponent<Animator>();
			eventHandler = GetComponent<AnimatorEventHandler>();
			if (animator != null && eventHandler == null)
			{
				eventHandler = base.gameObject.AddComponent<AnimatorEventHandler>();
			}
			if (eventHandler != null)
			{
				eventHandler.OnStateChanged = OnStateChanged;
			}
			return animator;
		}
	}

	private void OnStateChanged(AnimatorStateInfo prev, AnimatorStateInfo current)
	{
		if (current.nameHash == showState)
		{
			OnAppear();
		}
		else if (current.nameHash == hideState)
		{
			OnDisappear();
		}
	}

	public bool IsAnimating
	{
		get
		{
			return isAnimating;
		}
	}

	public void AddChild(BaseUI ui)
	{
		if (mainPanel != null)
		{
			ui.transform.parent = mainPanel.transform;
		}
		else
		{
			ui.transform.parent = base.transform;
		}
		Util.Normalize(ui.transform);
		// The child takes this screen's base depth, which shifts all of its panels by the
		// difference.
		ui.BaseDepth = BaseDepth;
	}

	public void Open()
	{
		Open(animation: true);
	}

	public void Close()
	{
		Close(animation: true);
	}

	public bool Escape()
	{
		return Escape(animation: true);
	}

	public virtual void Open(bool animation)
	{
		Show(animation, resume: false);
	}

	public virtual void Resume(bool animation)
	{
		temporaryClose = false;
		Show(animation, resume: true);
	}

	public virtual void Close(bool animation)
	{
		// Clearing temporaryClose lets a Destroy closeAction really destroy the object once it is
		// hidden.
		temporaryClose = false;
		if (navigation != null)
		{
			navigation.RemoveUI(this);
		}
		Hide(animation, suspend: false);
	}

	public virtual void Suspend(bool animation)
	{
		// Marking the close as temporary makes OnDisappear only deactivate the object, even when
		// closeAction is Destroy.
		temporaryClose = true;
		Hide(animation, suspend: true);
	}

	/// <summary>
	/// Returns false while the back button is disabled or a transition is running. Otherwise it
	/// steps back through navigation when this is its top screen, or closes itself, and returns
	/// true.
	/// </summary>
	public virtual bool Escape(bool animation)
	{
		if (disableBackButton)
		{
			return false;
		}
		if (IsAnimating)
		{
			return false;
		}
		if (navigation != null && navigation.AllTopUI == this)
		{
			navigation.Back(animation);
		}
		else
		{
			Close(animation);
		}
		return true;
	}

	private void Show(bool animation, bool resume)
	{
		if (!(this == null) && !(base.gameObject == null))
		{
			// The object is activated first because LockUI builds and shows the lock only while
			// the object is active in the hierarchy.
			base.gameObject.SetActive(value: true);
			LockUI();
			WillAppear();
			if (Animator != null)
			{
				// isAnimating stays true until OnAppear runs.
				isAnimating = true;
				if (animation)
				{
					// Uses the animator field that the Animator property has just refreshed.
					animator.SetTrigger((!resume) ? showTrigger : resumeTrigger);
				}
				else
				{
					Animator.Play(showState);
				}
			}
			else
			{
				// With no Animator, the screen counts as shown at once.
				OnAppear();
			}
			if (mainPanel != null)
			{
				mainPanel.Refresh();
			}
		}
	}

	private void Hide(bool animation, bool suspend)
	{
		if (!(this == null) && !(base.gameObject == null))
		{
			LockUI();
			WillDisappear();
			// The buttons stay disabled after hiding until OnAppear re-enables them.
			LockButtons();
			if (Animator != null)
			{
				isAnimating = true;
				if (animation)
				{
					Animator.SetTrigger((!suspend) ? hideTrigger : suspendTrigger);
				}
				else
				{
					Animator.Play(hideState);
				}
			}
			else
			{
				OnDisappear();
			}
			if (mainPanel != null)
			{
				mainPanel.Refresh();
			}
		}
	}

	protected virtual void WillAppear()
	{
	}

	protected virtual void WillDisappear()
	{
	}

	protected virtual void OnAppear()
	{
		isAnimating = false;
		UnlockUI();
		UnlockButtons();
		if (OnAppeared != null)
		{
			OnAppeared();
		}
	}

	protected virtual void OnDisappear()
	{
		isAnimating = false;
		switch (closeAction)
		{
		case CloseType.Destroy:
			// A suspended screen is only deactivated, so Resume can show it again.
			if (temporaryClose)
			{
				base.gameObject.SetActive(value: false);
			}
			else
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
			break;
		case CloseType.Disable:
			base.gameObject.SetActive(value: false);
			break;
		}
		if (OnDisappeared != null)
		{
			OnDisappeared();
		}
	}

	public bool IsOpen
	{
		get
		{
			return base.gameObject.activeSelf;
		}
	}

	public virtual Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, Vector3.one);
	}

	/// <summary>
	/// Builds a Lock object with its own UIPanel, plus a Collider object holding a BoxCollider and
	/// a widget sized and placed to match MainPanel's widget bounds. These are linked with
	/// MainPanel through Util.Reparent. Without MainPanel it does nothing, so lockPanel stays null.
	/// </summary>
	private void GenerateLock()
	{
		if (!(mainPanel == null))
		{
			GameObject lockObject = new GameObject("Lock");
			lockObject.layer = LayerMask.NameToLayer("NGUI");
			lockPanel = lockObject.AddComponent<UIPanel>();
			GameObject colliderObject = new GameObject("Collider");
			colliderObject.layer = LayerMask.NameToLayer("NGUI");
			Util.Reparent(lockObject, colliderObject);
			Util.Reparent(mainPanel.gameObject, lockObject);
			colliderObject.AddComponent<BoxCollider>();
			UIWidget colliderWidget = colliderObject.AddComponent<UIWidget>();
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(mainPanel.transform, false);
			colliderWidget.transform.localPosition = bounds.center;
			colliderWidget.width = (int)bounds.size.x;
			colliderWidget.height = (int)bounds.size.y;
			NGUITools.UpdateWidgetCollider(colliderObject);
		}
	}

	private IEnumerator UpdateLockDepth()
	{
		// Waits for the end of the frame so that panels set up during this frame are counted. The
		// lock then goes one above the highest panel under MainPanel; for example, depths 3 and 7
		// put it at 8.
		yield return new WaitForEndOfFrame();
		UIPanel[] componentsInChildren = mainPanel.gameObject.GetComponentsInChildren<UIPanel>();
		int max = mainPanel.depth;
		foreach (UIPanel panel in componentsInChildren)
		{
			max = Mathf.Max(max, panel.depth);
		}
		lockPanel.depth = max + 1;
	}

	protected void LockUI()
	{
		// When the object is inactive, no lock is shown, because the coroutine cannot be started
		// on it.
		if (base.gameObject.activeInHierarchy)
		{
			if (lockPanel == null)
			{
				GenerateLock();
			}
			if (lockPanel != null)
			{
				lockPanel.gameObject.SetActive(value: true);
				StartCoroutine(UpdateLockDepth());
			}
		}
	}

	protected void UnlockUI()
	{
		// The lock is built here if it is missing, so a later LockUI only needs to reactivate it.
		if (lockPanel == null)
		{
			GenerateLock();
		}
		if (lockPanel != null)
		{
			lockPanel.gameObject.SetActive(value: false);
		}
	}

	protected void LockButtons()
	{
		ButtonEnableControl(enable: false);
	}

	protected void UnlockButtons()
	{
		ButtonEnableControl(enable: true);
	}

	private void ButtonEnableControl(bool enable)
	{
		// Entries that are null or destroyed are skipped.
		foreach (UIButton lockButton in lockButtons)
		{
			if (!(lockButton == null))
			{
				lockButton.isEnabled = enable;
			}
		}
	}

	/// <summary>
	/// Swaps the controller while keeping the current layer 0 state, then resets the event handler
	/// so the swap is not reported as a state change.
	/// </summary>
	public void ChangeAnimation(RuntimeAnimatorController anime)
	{
		if (Animator != null)
		{
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			animator.runtimeAnimatorController = anime;
			animator.Rebind();
			animator.Play(currentAnimatorStateInfo.nameHash);
			eventHandler.Reset();
		}
	}
}
