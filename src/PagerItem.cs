/*
 * Previous/next page control that shows the page text. It hides the previous button at page 1 or
 * lower and the next button at the last page or beyond. Each click moves the page by one, passes
 * the new page to the matching callback, then refreshes the buttons.
 */
using UnityEngine;
using System;

public class PagerItem : MonoBehaviour
{
	[SerializeField]
	UIButton nextPageButton;

	[SerializeField]
	UIButton prevPageButton;

	[SerializeField]
	UILabel pageLabel;

	int currentPage = 0;
	int totalPage   = 0;

	public Action<int> onPrevPage;

	public Action<int> onNextPage;

	public void Initialize(int currentPage, int totalPage)
	{
		this.currentPage = currentPage;
		this.totalPage = totalPage;

		UpdateView();
	}
	
	void UpdateView()
	{
		if(this.currentPage <= 1)
		{
			this.prevPageButton.gameObject.SetActive(false);
		}
		else
		{
			this.prevPageButton.gameObject.SetActive(true);
		}

		// For example, page 3 of 3 hides next, and page 1 of 1 hides both buttons.
		if(this.currentPage >= this.totalPage)
		{
			this.nextPageButton.gameObject.SetActive(false);
		}
		else
		{
			this.nextPageButton.gameObject.SetActive(true);
		}

		this.pageLabel.text = Localization.Format("Common.Pager.PageText", this.currentPage, this.totalPage);
	}

	public void OnPrevPageButtonClicked()
	{
		this.currentPage--;
		this.onPrevPage(this.currentPage);
		UpdateView();
	}

	public void OnNextPageButtonClicked()
	{
		this.currentPage++;
		this.onNextPage(this.currentPage);
		UpdateView();
	}
}
