/*
 * A tutorial window that pages through instantiated prefabs on an NGUI grid. Initialize fills the
 * grid and hooks UICenterOnChild; its onCenter callback sets currentPage and updates the page
 * label and pager buttons. The tap and flick handlers only ask UICenterOnChild to center on a
 * neighbouring child. Initialize must run before Start, which reads sliderContents.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SlidableWindow : TutorialBaseWindow
{
	[SerializeField]
	protected UIGrid grid;

	[SerializeField]
	protected UILabel pageNumberLabel;

	[SerializeField]
	protected UIButton leftPager;

	[SerializeField]
	protected UIButton rightPager;

	[SerializeField]
	protected UILabel title;

	[SerializeField]
	protected UIScrollView scrollView;

	[SerializeField]
	protected GameObject closeButton;

	protected List<Prefab> sliderContents;

	protected int currentPage = 1;

	public void Initialize(string title, List<Prefab> sliderContents)
	{
		this.title.text = title;
		this.sliderContents = sliderContents;
		foreach (Prefab sliderContent in sliderContents)
		{
			Util.InstantiateTo(grid.gameObject, sliderContent);
		}
		grid.gameObject.GetComponent<UICenterOnChild>().onCenter = OnSliderOnCenter;
		closeButton.SetActive(false);
		// With one page or none, scrolling is turned off.
		if (sliderContents.Count <= 1)
		{
			scrollView.enabled = false;
		}
	}

	protected virtual void Start()
	{
		UpdatePageNumberLabel();
		UpdatePager();
	}

	protected virtual void OnSliderOnCenter(GameObject centerObject)
	{
		// Pages are 1-based, so grid index 0 is page 1.
		currentPage = grid.GetIndex(centerObject.transform) + 1;
		UpdatePageNumberLabel();
		UpdatePager();
	}

	protected virtual void UpdatePageNumberLabel()
	{
		pageNumberLabel.text = $"{currentPage}/{sliderContents.Count}";
	}

	protected virtual void UpdatePager()
	{
		leftPager.gameObject.SetActive(true);
		rightPager.gameObject.SetActive(true);
		if (currentPage == 1)
		{
			leftPager.gameObject.SetActive(false);
		}
		// The close button is never hidden again, so once the last page has been reached it stays
		// visible when paging back.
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
		// From page 3 (index 2), this centers on child index 1, which is page 2.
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
		// Stops at the last grid child; for example, with 4 children, page 4 gives index 3 and
		// returns.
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
		// Centering is switched off for the flick and switched back on 0.1 seconds later through
		// Invoke by name.
		grid.gameObject.GetComponent<UICenterOnChild>().enabled = false;
		if (direction == UIFlick.Direction.Left)
		{
			OnTapRightPager();
		}
		else
		{
			OnTapLeftPager();
		}
		Invoke("ActivateCenterOnChild", 0.1f);
	}

	private void ActivateCenterOnChild()
	{
		grid.gameObject.GetComponent<UICenterOnChild>().enabled = true;
	}

	protected override void OnDisappear()
	{
		base.OnDisappear();
		// Closing the window completes one tutorial step.
		SingletonBehaviour<TutorialManager>.Instance.CompleteOneStep();
	}
}
