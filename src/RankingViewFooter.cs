/*
 * Pager footer for the ranking screen. It shows page/pageMax, enables or disables the next, back
 * and own-ranking buttons, and forwards presses to the callbacks given in Initialize, with true
 * for next and false for back. DisableButtons turns all three off during loads, and UpdateView
 * turns them back on as far as the page allows.
 */
using UnityEngine;

public class RankingViewFooter : MonoBehaviour
{
	[SerializeField]
	private UILabel pagerLabel;
	[SerializeField]
	private UIButton nextPagerButton;
	[SerializeField]
	private UIButton backPagerButton;
	[SerializeField]
	private UIButton ownersRankingButton;
	System.Action<bool> onPagerButton;
	System.Action onOwnerRankingButton;

	public void Initialize (System.Action<bool> onPagerButton, System.Action onOwnerRankingButton)
	{
		this.onPagerButton = onPagerButton;
		this.onOwnerRankingButton = onOwnerRankingButton;
	}

	public void UpdateView (int page, int pageMax)
	{
		SetPageLabel (page, pageMax);
		UpdatePagerButtonView (page, pageMax);
		ownersRankingButton.isEnabled = true;
	}

	public void DisableButtons ()
	{
		backPagerButton.isEnabled = false;
		nextPagerButton.isEnabled = false;
		ownersRankingButton.isEnabled = false;
	}

	void SetPageLabel (int page, int pageMax)
	{
		pagerLabel.text = page + "/" + pageMax + "ページ";
	}

	void UpdatePagerButtonView (int page, int pageMax)
	{
		// Next is off on the last page or beyond, and back is off only on page 1. For example,
		// page 3 of 3 enables back only.
		bool isMaxPage = page >= pageMax;
		nextPagerButton.isEnabled = !isMaxPage;
		backPagerButton.isEnabled = (page == 1) ? false : true;
	}

	public void OnNextPagerButton ()
	{
		if (onPagerButton != null) {
			onPagerButton (true);
		}
	}

	public void OnBackPagerButton ()
	{
		if (onPagerButton != null) {
			onPagerButton (false);
		}
	}

	public void OnOwnersRankingButton ()
	{
		if (onOwnerRankingButton != null) {
			onOwnerRankingButton ();
		}
	}
}
