using UnityEngine;

/// <summary>
/// The list of characters waiting for a gift of clothes. Choosing one opens the costume selection
/// on the same window.
/// </summary>
public class DonationListView : BaseUI
{
	[SerializeField]
	private Prefab targetPrefab;

	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private UIScrollView scrollView;

	[SerializeField]
	private GameObject nothingObj;

	private UnbestowedModel[] unbestoweds;

	private Donation fieldDonation;

	private DonationSelectView selectView;

	public void Initialize(UnbestowedModel[] models, Donation donation)
	{
		unbestoweds = models;
		fieldDonation = donation;
		UpdateView();
	}

	/// <summary>
	/// The list is read again on return, since a gift removes its character from the donation.
	/// </summary>
	public override void Resume(bool animation)
	{
		base.Resume(animation);
		if (fieldDonation != null)
		{
			unbestoweds = fieldDonation.UnbestowedModel;
		}
		UpdateView();
	}

	private void UpdateView()
	{
		Util.DeleteAllChildren(grid.transform);
		int count = unbestoweds != null ? unbestoweds.Length : 0;
		nothingObj.SetActive(count == 0);
		for (int i = 0; i < count; i++)
		{
			GameObject targetObject = Util.InstantiateTo(grid.gameObject, targetPrefab);
			targetObject.name = string.Format("item{0:000}", i);
			DonationTarget target = targetObject.GetComponent<DonationTarget>();
			target.Initialize(unbestoweds[i]);
			target.OnSelect = OnSelect;
		}
		grid.Reposition();
		scrollView.ResetPosition();
	}

	private void OnSelect(UnbestowedModel model)
	{
		// Only one selection screen at a time.
		if (selectView != null)
		{
			return;
		}
		selectView = SingletonBehaviour<UIManager>.Instance.GenerateUI<DonationSelectView>("DonationSelectView");
		selectView.ReceiveSetting(model, fieldDonation);
		navigation.BaseUI.AddChild(selectView);
		navigation.PushUI(selectView);
	}

	public void OnCloseButton()
	{
		if (navigation != null)
		{
			navigation.BaseUI.Close();
		}
	}
}
