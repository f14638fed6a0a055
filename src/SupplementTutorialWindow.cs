/*
 * A tutorial window that loads a SupplementalTutorial's asset and then shows its pages on an NGUI
 * grid, each with a localized title. Initialize starts a coroutine that shows a loading icon until
 * the asset is ready, then collects the pages, fills the grid and sets assetLoadEnd. Start's
 * coroutine waits for that flag before it sets up the pager. Paging runs through UICenterOnChild,
 * whose onCenter callback updates the title, page number and pager buttons. Closing unloads the
 * asset and calls onComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SupplementTutorialWindow : TutorialBaseWindow
{
	private const int MaxPage = 20;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UILabel pageNumberLabel;

	[SerializeField]
	private UIButton leftPager;

	[SerializeField]
	private UIButton rightPager;

	[SerializeField]
	private UILabel title;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private GameObject closeButton;

	[SerializeField]
	private GameObject loadingPos;

	private SupplementalTutorial tutorial;

	private List<string> titles = new List<string>();

	private List<GameObject> sliderContents = new List<GameObject>();

	private int currentPage = 1;

	private bool assetLoadEnd;

	public Action onComplete;

	public void Initialize(SupplementalTutorial tutorial)
	{
		this.tutorial = tutorial;
		title.text = string.Empty;
		closeButton.SetActive(false);
		StartCoroutine(WaitForAssetLoad());
	}

	private IEnumerator WaitForAssetLoad()
	{
		// The loading icon is placed 20 above the window's base depth so that it draws over the
		// window.
		LoadingIcon loading = SingletonBehaviour<UIManager>.Instance.CopyLoadingIconTo(loadingPos, BaseDepth + 20);
		tutorial.LoadAsset();
		while (!tutorial.AssetIsReady)
		{
			yield return null;
		}
		UnityEngine.Object.Destroy(loading.gameObject);
		PreparePage();
		assetLoadEnd = true;
	}

	private void PreparePage()
	{
		for (int i = 0; i < MaxPage; i++)
		{
			// Pages are named with two digits, Page00 to Page19; any that are missing are skipped,
			// so the lists hold only the pages found.
			string pageName = $"Page{i:00}";
			GameObject slider = tutorial.FindPage(pageName);
			if (slider != null)
			{
				string titleKey = $"SupplementTutorialTitle.{tutorial.asset}.{pageName}";
				string pageTitle = string.Empty;
				// A page with no localization entry gets an empty title, which keeps titles
				// aligned index for index with sliderContents.
				if (Localization.Exists(titleKey))
				{
					pageTitle = Localization.Get(titleKey);
				}
				titles.Add(pageTitle);
				sliderContents.Add(slider);
			}
		}
		// At least one page must have been found, because titles[0] is read directly.
		title.text = titles[0];
		foreach (GameObject sliderContent in sliderContents)
		{
			GameObject gameObject = Util.InstantiateTo(grid.gameObject, sliderContent);
			SingletonBehaviour<TutorialManager>.Instance.AttachFont(gameObject);
		}
		// Repositions the grid after filling it, before onCenter is hooked and the label is set.
		grid.Reposition();
		grid.gameObject.GetComponent<UICenterOnChild>().onCenter = OnSliderOnCenter;
		UpdatePageNumberLabel();
	}

	protected override void OnDisappear()
	{
		// The asset is unloaded before the base class hides or destroys the window and before
		// onComplete runs.
		tutorial.UnloadAsset();
		base.OnDisappear();
		if (onComplete != null)
		{
			onComplete();
		}
	}

	private void Start()
	{
		StartCoroutine("AsyncStart");
	}

	/// <summary>
	/// Start can run before the asset has loaded, so this waits for the flag set by
	/// WaitForAssetLoad before using sliderContents.
	/// </summary>
	private IEnumerator AsyncStart()
	{
		while (!assetLoadEnd)
		{
			yield return null;
		}
		UpdatePageNumberLabel();
		UpdatePager();
		if (sliderContents.Count <= 1)
		{
			scrollView.enabled = false;
		}
	}

	private void OnSliderOnCenter(GameObject centerObject)
	{
		int index = grid.GetIndex(centerObject.transform);
		// A grid child beyond the collected pages leaves the title unchanged.
		if (index < sliderContents.Count)
		{
			title.text = titles[index];
		}
		currentPage = index + 1;
		UpdatePageNumberLabel();
		UpdatePager();
	}

	private void UpdatePageNumberLabel()
	{
		pageNumberLabel.text = $"{currentPage}/{sliderContents.Count}";
	}

	private void UpdatePager()
	{
		leftPager.gameObject.SetActive(true);
		rightPager.gameObject.SetActive(true);
		if (currentPage == 1)
		{
			leftPager.gameObject.SetActive(false);
		}
		// As in the other pager, the close button stays visible once the last page has been
		// reached.
		if (currentPage == sliderContents.Count)
		{
			rightPager.gameObject.SetActive(false);
			closeButton.SetActive(true);
		}
	}

	public void OnTapLeftPager()
	{
		int num = currentPage - 1;
		if (num <= 0)
		{
			return;
		}
		Transform child = grid.transform.GetChild(num - 1);
		if (child == null)
		{
			return;
		}
		grid.gameObject.GetComponent<UICenterOnChild>().CenterOn(child);
	}

	public void OnTapRightPager()
	{
		int num = currentPage - 1;
		// Stops at the last grid child, so paging right on the final page does nothing.
		if (num >= grid.transform.childCount - 1)
		{
			return;
		}
		Transform child = grid.transform.GetChild(num + 1);
		if (child == null)
		{
			return;
		}
		grid.gameObject.GetComponent<UICenterOnChild>().CenterOn(child);
	}

	public void OnFlick(UIFlick.Direction direction)
	{
		grid.gameObject.GetComponent<UICenterOnChild>().enabled = false;
		if (direction == UIFlick.Direction.Left)
		{
			OnTapRightPager();
		}
		else
		{
			OnTapLeftPager();
		}
		// Centering is restored 0.1 seconds after the flick.
		Invoke("ActivateCenterOnChild", 0.1f);
	}

	private void ActivateCenterOnChild()
	{
		grid.gameObject.GetComponent<UICenterOnChild>().enabled = true;
	}

	/// <summary>
	/// Uses the sound manager's PlaySound in place of the immediate call that the base tutorial
	/// window makes.
	/// </summary>
	protected override void PlayOpenSound()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(base.openSe, 1f, 1f, 2);
	}
}
