/*
 * Lists every facility bonus entry of the balloon event and shows their summed bonus. Initialize
 * rebuilds the grid rows from the event data and does nothing when the list is null or empty,
 * leaving the bonus label untouched.
 */
using System.Collections.Generic;
using UnityEngine;

public class KingTrendView : BaseUI
{
	const int OneTimeDisplayList = 9;

	[SerializeField] Prefab itemPrefab;
	[SerializeField] UIScrollView scrollView;
	[SerializeField] UIGrid grid;
	[SerializeField] UILabel bonusFesLabel;
	[SerializeField] GameObject LoadingIconPos;

	public void Initialize()
	{
		List<EvtBalloonKingTrend> ebkts = Evt.Instance.evtBalloon.evtBalloonKingTrends;

		if (ebkts != null && ebkts.Count > 0)
		{
			GenerateItems(ebkts);

			bonusFesLabel.text = GetTotalKingTrend(ebkts).ToString("+0;-0");
		}
	}

	private void GenerateItems(List<EvtBalloonKingTrend> ebkts)
	{
		// Old rows are removed first, so repeated Initialize calls don't stack rows.
		Util.DeleteAllChildren(grid.transform);

		List<GameObject> list = new List<GameObject>();

		int index = 0;
		foreach (EvtBalloonKingTrend ebkt in ebkts)
		{
			GameObject go = InstantiateItem(index, ebkt);

			if (index >= OneTimeDisplayList)
			{
				list.Add(go);
			}
			index++;
		}

		grid.Reposition();

		// The scroll view is reset to the top after the grid is repositioned.
		scrollView.contentPivot = UIWidget.Pivot.Top;
		scrollView.ResetPosition();
	}

	private GameObject InstantiateItem(int index, EvtBalloonKingTrend ebkt)
	{
		GameObject go = Util.InstantiateTo(grid.gameObject, itemPrefab);
		go.name = string.Format("item{0:000}", index);

		KingTrendListItem scr = go.GetComponent<KingTrendListItem>();
		scr.Initialize(ebkt);

		return go;
	}

	/// <summary>
	/// Sums point times owned count for each entry, with the count capped at amountMax. For
	/// example, 5 points with 4 owned and a cap of 3 adds 15.
	/// </summary>
	public int GetTotalKingTrend(List<EvtBalloonKingTrend> ebkts)
	{
		int total = 0;
		foreach (EvtBalloonKingTrend ebkt in ebkts)
		{
			int count = SingletonBehaviour<FacilityManager>.Instance.CountOfFacility(ebkt.mstFacilityId);

			if (count > ebkt.amountMax)
			{
				count = ebkt.amountMax;
			}

			total += ebkt.point * count;
		}

		return total;
	}

	public void OnBackButtonClicked()
	{
		if (navigation != null)
		{
			navigation.Back(true);
		}
	}
}
