/*
 * Window whose root is a DonationListView, built on the first Start from the models and Donation
 * given to Initialize.
 */
using UnityEngine;

public class DonationWindow : WindowUI
{
	DonationListView listView;
    UnbestowedModel[] unbestowe;
    Donation fieldDonation;

    public void Initialize(UnbestowedModel[] models, Donation donation)
    {
        unbestowe = models;
        fieldDonation = donation;
    }

    void Start()
	{
		// Initialize must have run before Start, since the list is built only here and only once.
		if (listView == null)
		{
            listView = SingletonBehaviour<UIManager>.Instance.GenerateUI<DonationListView>("DonationListView");
            this.listView.Initialize(unbestowe, fieldDonation);
            this.SetRootUI(listView);
		}
	}
}
