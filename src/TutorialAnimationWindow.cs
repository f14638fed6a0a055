/*
 * A tutorial window that shows one instantiated animation under a title. The animation is kept
 * inactive until Start, and the close button appears when its AnimationEnd callback fires. Closing
 * the window completes a tutorial step.
 */
using UnityEngine;

public class TutorialAnimationWindow : TutorialBaseWindow
{
	[SerializeField]
	private UILabel title;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private GameObject closeButton;

	private GameObject animationObj;

	public void Initialize(string title, GameObject animationObj)
	{
		this.title.text = title;
		// The instance goes into the grid; the prefab passed in is left untouched.
		this.animationObj = Util.InstantiateTo(grid.gameObject, animationObj);
		this.animationObj.GetComponent<TutorialAnimation>().AnimationEnd = AnimationEnd;
		this.animationObj.SetActive(false);
		closeButton.SetActive(false);
	}

	private void Start()
	{
		animationObj.SetActive(true);
	}

	private void AnimationEnd()
	{
		closeButton.SetActive(true);
	}

	protected override void OnDisappear()
	{
		base.OnDisappear();
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
	}
}
