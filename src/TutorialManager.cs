using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// チュートリアルの進行管理
/// The user's tutorial state (UserTutorialStatus) picks a TutorialScene of TutorialData, and the
/// scene's tutorials run one after another in the Ingame scene: each is entered (popup, field
/// target, indicator, TutorialEventReceiver.EnterTutorial to the objects that take part) and is
/// completed by whoever performs its task (CompleteOneStep). When the last one of a scene is
/// completed the user moves to the next state, on the server too (next_state, or done after the
/// last state). States without a TutorialScene, Prologue and AvatarCreate, are run by their own
/// scenes, whose controllers tell the server; completing one only moves the local state.
/// Supplemental tutorials are one-time help pages shown before a task.
/// </summary>
public class TutorialManager : SingletonBehaviour<TutorialManager>
{
	//======================================================================
	// Prefab
	//======================================================================
	[SerializeField]
	private TutorialData tutorialData;

	[SerializeField]
	private TutorialAssetDB assetDB;

	/// <summary>
	/// Asset bundles the tutorial uses; AssetManager downloads them before the game starts.
	/// </summary>
	[SerializeField]
	private List<string> requireAssets = new List<string>();

	/// <summary>
	/// Font given to the labels of tutorial pages loaded from asset bundles.
	/// </summary>
	[SerializeField]
	private UIFont font;

	//======================================================================
	// Field
	//======================================================================
	private UserModel user;

	private TutorialScene currentScene;
	private int currentIndex;

	// True once the Ingame scene has entered the tutorial; cleared by Initialize.
	private bool running = false;
	// True while the current tutorial has been entered and not yet exited.
	private bool entered = false;
	// Waits for the open UIs to close before entering a tutorial without nextOnComplete.
	private IEnumerator waitRoutine = null;

	private List<Indicator> indicators = new List<Indicator>();
	private List<Collider2D> lockedColliders = new List<Collider2D>();
	private ButlerFieldMessage fieldButlerMessage = null;

	//======================================================================
	// Property
	//======================================================================
	public bool InTutorial
	{
		get { return user != null && user.InTutorial; }
	}

	/// <summary>
	/// The tutorial being played, or the next one while it waits to be entered. Null when the
	/// state has no TutorialScene.
	/// </summary>
	public Tutorial CurrentTutorial
	{
		get
		{
			if (currentScene == null || currentIndex >= currentScene.tutorials.Count)
			{
				return null;
			}
			return currentScene.tutorials[currentIndex];
		}
	}

	public List<string> RequireAssets
	{
		get { return requireAssets; }
	}

	//======================================================================
	// Initialize
	//======================================================================
	/// <summary>
	/// Called after every login with the loaded user. A tutorial left halfway starts again from
	/// the first tutorial of its state.
	/// </summary>
	public void Initialize(UserModel user)
	{
		StopWaiting();
		ClearStep(CurrentTutorial);
		this.user = user;
		running = false;
		entered = false;
		SetScene();

		// Supplemental tutorials already seen carry the user's record.
		foreach (SupplementalTutorial supplemental in tutorialData.supplements)
		{
			supplemental.Model = user.supplementalTutorials.Find(m => m.category == supplemental.category);
		}
	}

	private void SetScene()
	{
		UserTutorialStatus status = user.tutorialState.GetValueOrDefault();
		currentScene = tutorialData.scenes.Find(s => s.status == status);
		currentIndex = 0;
	}

	/// <summary>
	/// The scene that plays the current state.
	/// </summary>
	public string GetTutorialSceneName()
	{
		switch (user.tutorialState.GetValueOrDefault())
		{
			case UserTutorialStatus.Prologue:
				return "Prologue";
			case UserTutorialStatus.AvatarCreate:
				return "AvatarCreate";
			default:
				return "Ingame";
		}
	}

	//======================================================================
	// Progress
	//======================================================================
	/// <summary>
	/// Called by the Ingame scene once it is ready.
	/// </summary>
	public void EnterTutorial()
	{
		if (!InTutorial)
		{
			return;
		}
		StopWaiting();
		if (entered)
		{
			ClearStep(CurrentTutorial);
			entered = false;
		}
		running = true;
		EnterStep();
	}

	/// <summary>
	/// Completes the current tutorial. Outside the tutorial, and before the Ingame scene has
	/// entered it, this does nothing.
	/// </summary>
	public void CompleteOneStep()
	{
		if (!InTutorial)
		{
			return;
		}

		// Prologue and AvatarCreate: the scene's controller tells the server.
		if (currentScene == null)
		{
			user.TutorialCompleteOne();
			SetScene();
			return;
		}

		if (!running)
		{
			return;
		}

		StopWaiting();

		TutorialScene scene = currentScene;
		Tutorial tutorial = CurrentTutorial;
		bool wasEntered = entered;
		ClearStep(tutorial);
		entered = false;

		currentIndex++;
		if (currentIndex >= scene.tutorials.Count)
		{
			// The state is over: the next state's scene follows.
			user.TutorialCompleteOne();
			if (user.InTutorial)
			{
				TutorialModel.NextState(() => { });
			}
			else
			{
				TutorialModel.Done();
			}
			SetScene();
		}

		if (wasEntered)
		{
			SendTutorialEvent(false, scene, tutorial);
		}

		if (!InTutorial || CurrentTutorial == null)
		{
			return;
		}

		if (tutorial.nextOnComplete)
		{
			EnterStep();
		}
		else
		{
			waitRoutine = WaitForUIClosed();
			StartCoroutine(waitRoutine);
		}
	}

	/// <summary>
	/// Without nextOnComplete the next tutorial waits until every window has closed.
	/// </summary>
	private IEnumerator WaitForUIClosed()
	{
		while (SingletonBehaviour<UIManager>.Instance.UICount > 0)
		{
			yield return null;
		}
		waitRoutine = null;
		EnterStep();
	}

	private void StopWaiting()
	{
		if (waitRoutine != null)
		{
			StopCoroutine(waitRoutine);
			waitRoutine = null;
		}
	}

	/// <summary>
	/// Prepares the field and the popup first, then tells the receivers; a receiver may complete
	/// the tutorial at once, so nothing follows the event.
	/// </summary>
	private void EnterStep()
	{
		Tutorial tutorial = CurrentTutorial;
		if (tutorial == null)
		{
			return;
		}
		entered = true;

		if (tutorial.IsIngameRequired)
		{
			GameObject target = tutorial.target.GetObject();

			if (tutorial.cameraFocusForce)
			{
				IngameCamera camera = SingletonBehaviour<IngameCamera>.Instance;
				camera.FocusTo(target.transform, new Vector3(tutorial.cameraOffset.x, tutorial.cameraOffset.y, 0f));
				// Scroll only: the zoom is held at the given size.
				if (tutorial.cameraFixZoom)
				{
					camera.IdealZoomAmount = tutorial.cameraFixZoomSize;
				}
			}

			if (tutorial.unlockTarget)
			{
				LockAllFieldObjectWithoutTarget(target);
			}
			else
			{
				LockAllFieldObjectWithoutTarget();
			}

			if (tutorial.showIndicator)
			{
				indicators.Add(tutorial.indicator.Generate(tutorial.target));
			}
		}

		if (tutorial.showFieldButler)
		{
			ShowFieldButler(tutorial);
		}

		if (tutorial.showPopup)
		{
			ShowPopup(tutorial);
		}

		SendTutorialEvent(true, currentScene, tutorial);
	}

	/// <summary>
	/// Takes down what the tutorial put on the field.
	/// </summary>
	private void ClearStep(Tutorial tutorial)
	{
		PopUIIndicatorTo(0);
		UnlockAllFieldObject();
		if (fieldButlerMessage != null)
		{
			Destroy(fieldButlerMessage.gameObject);
			fieldButlerMessage = null;
			SingletonBehaviour<NPCAvatarManager>.Instance.ReturnAvatar(NPCAvatar.Butler, SingletonBehaviour<IngameTerritory>.Instance.TerritoryEntrance);
		}
		if (tutorial != null)
		{
			tutorial.target.Cleanup();
		}
	}

	private void SendTutorialEvent(bool enter, TutorialScene scene, Tutorial tutorial)
	{
		foreach (TutorialEventReceiver receiver in UnityEngine.Object.FindObjectsOfType<TutorialEventReceiver>())
		{
			if (enter)
			{
				receiver.EnterTutorial(scene, tutorial);
			}
			else
			{
				receiver.ExitTutorial(scene, tutorial);
			}
		}
	}

	//======================================================================
	// Popup
	//======================================================================
	/// <summary>
	/// Closing the popup completes the tutorial (ButlerMessageWindow, TutorialAnimationWindow and
	/// SlidableWindow call CompleteOneStep).
	/// </summary>
	private void ShowPopup(Tutorial tutorial)
	{
		UIManager uiManager = SingletonBehaviour<UIManager>.Instance;
		switch (tutorial.popup.type)
		{
			case Tutorial.Popup.Type.Butler:
				ButlerMessageWindow butler = uiManager.PresentUI<ButlerMessageWindow>("ButlerMessageWindow");
				butler.Initialize(Localization.Get(tutorial.popup.description));
				break;
			case Tutorial.Popup.Type.Animation:
				TutorialAnimationWindow animation = uiManager.PresentUI<TutorialAnimationWindow>("TutorialAnimationWindow");
				animation.Initialize(Localization.Get(tutorial.topic), assetDB.FindAnimation(tutorial.popup.asset).gameObject);
				break;
			case Tutorial.Popup.Type.Slidable:
				SlidableWindow slidable = uiManager.PresentUI<SlidableWindow>("SlidableWindow");
				slidable.Initialize(Localization.Get(tutorial.topic), assetDB.FindSlide(tutorial.popup.asset));
				break;
		}
	}

	/// <summary>
	/// The butler stands beside the target and speaks in a balloon; on the right side the balloon
	/// is mirrored to face the target.
	/// </summary>
	private void ShowFieldButler(Tutorial tutorial)
	{
		Tutorial.FieldButlerFactory factory = tutorial.fieldButler;
		Vector3 position = factory.GetPosition(tutorial.target);
		AvatarControl butler = SingletonBehaviour<NPCAvatarManager>.Instance.CallAvatar(NPCAvatar.Butler, position, true);
		fieldButlerMessage = SingletonBehaviour<UIManager>.Instance.GenerateUI<ButlerFieldMessage>("ButlerFieldMessage");
		fieldButlerMessage.Initialize(butler, Localization.Get(factory.message));
		if (factory.position == Tutorial.FieldButlerFactory.ButlerPostion.Right)
		{
			fieldButlerMessage.Reverse();
		}
	}

	/// <summary>
	/// Gives the tutorial font to every label under the object.
	/// </summary>
	public void AttachFont(GameObject target)
	{
		foreach (UILabel label in target.GetComponentsInChildren<UILabel>(true))
		{
			label.bitmapFont = font;
		}
	}

	//======================================================================
	// Indicator
	//======================================================================
	/// <summary>
	/// Indicators are stacked; the current tutorial's own indicator is the first one. All are
	/// removed when the tutorial is completed.
	/// </summary>
	public Indicator PushUIIndicator(GameObject target, Indicator.Direction direction, Vector3 offset)
	{
		Indicator indicator = SingletonBehaviour<UIManager>.Instance.GenerateUI<Indicator>("Indicator");
		indicator.Initialize(direction, Indicator.Type.UI, target, offset);
		indicators.Add(indicator);
		return indicator;
	}

	public Indicator PushFieldIndicator(GameObject target, Vector3? offset = null)
	{
		Indicator indicator = SingletonBehaviour<UIManager>.Instance.GenerateUI<Indicator>("Indicator");
		indicator.Initialize(Indicator.Direction.Down, Indicator.Type.FieldObject, target, offset);
		indicators.Add(indicator);
		return indicator;
	}

	public void PopUIIndicator()
	{
		if (indicators.Count == 0)
		{
			return;
		}
		Indicator indicator = indicators[indicators.Count - 1];
		indicators.RemoveAt(indicators.Count - 1);
		// An indicator moved under a window is gone with the window.
		if (indicator != null)
		{
			Destroy(indicator.gameObject);
		}
	}

	/// <summary>
	/// Pops until count indicators are left.
	/// </summary>
	public void PopUIIndicatorTo(int count)
	{
		while (indicators.Count > count)
		{
			PopUIIndicator();
		}
	}

	//======================================================================
	// Field Lock
	//======================================================================
	/// <summary>
	/// Makes every field object untappable except the given objects and what lies under them. A
	/// new lock replaces the previous one; the lock ends when the tutorial is completed.
	/// </summary>
	public void LockAllFieldObjectWithoutTarget(params GameObject[] targets)
	{
		UnlockAllFieldObject();
		foreach (FieldObject fieldObject in SingletonBehaviour<IngameTerritory>.Instance.GetComponentsInChildren<FieldObject>())
		{
			if (IsUnder(fieldObject.transform, targets))
			{
				continue;
			}
			Collider2D collider = fieldObject.collider2D;
			if (collider != null && collider.enabled)
			{
				collider.enabled = false;
				lockedColliders.Add(collider);
			}
		}
	}

	private void UnlockAllFieldObject()
	{
		foreach (Collider2D collider in lockedColliders)
		{
			// Objects removed meanwhile are skipped.
			if (collider != null)
			{
				collider.enabled = true;
			}
		}
		lockedColliders.Clear();
	}

	private static bool IsUnder(Transform transform, GameObject[] targets)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (Array.IndexOf(targets, t.gameObject) >= 0)
			{
				return true;
			}
		}
		return false;
	}

	//======================================================================
	// Supplemental Tutorial
	//======================================================================
	/// <summary>
	/// Null when the data has no supplemental tutorial of the category.
	/// </summary>
	public SupplementalTutorial Supplemental(SupplementalTutorialModel.Categories category)
	{
		return tutorialData.supplements.Find(s => s.category == category);
	}

	/// <summary>
	/// Shows the category's supplemental tutorial first when it has not been seen and priority
	/// allows it, then runs the task; otherwise the task runs at once.
	/// </summary>
	public void InsertSupplementTutorialBeforeTask(SupplementalTutorialModel.Categories category, Action task = null, bool priority = true)
	{
		SupplementalTutorial supplemental = Supplemental(category);
		if (priority && supplemental != null && supplemental.IsIncompleted)
		{
			supplemental.OnCompleted = task;
			supplemental.EnterTutorial();
		}
		else if (task != null)
		{
			task();
		}
	}

	/// <summary>
	/// Shows the unseen ones of the categories one after another.
	/// </summary>
	public void ShowInOrderSupplementalTutorial(List<SupplementalTutorialModel.Categories> categories)
	{
		ShowInOrder(categories, 0);
	}

	private void ShowInOrder(List<SupplementalTutorialModel.Categories> categories, int index)
	{
		if (index >= categories.Count)
		{
			return;
		}
		InsertSupplementTutorialBeforeTask(categories[index], () => ShowInOrder(categories, index + 1));
	}
}
