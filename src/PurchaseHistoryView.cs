/*
 * Shows the user's paid and free crystal counts after reloading the user from the server, with the
 * UI locked during the reload.
 */
using UnityEngine;

public class PurchaseHistoryView : BaseUI
{
	[SerializeField]
	private UILabel purchaseCrystalLabel;

	[SerializeField]
	private UILabel freeCrystalLabel;

	// Use this for initialization
	public void Initialize () 
	{
		UserModel user = IngameController.Instance.User;

		// The labels are blanked first so nothing stale shows while the reload is pending.
		this.purchaseCrystalLabel.text = string.Empty;
		this.freeCrystalLabel.text = string.Empty;

		// Both reload callbacks unlock, so the lock is released on success and on failure; on
		// failure the labels stay empty.
		SingletonBehaviour<UIManager>.Instance.Lock( UIManager.LockType.Normal );

		user.Reload(
			() =>
			{
				UserStatus status = user.status;
				UpdateView( status.paidCrystal, status.freeCrystal );

				SingletonBehaviour<UIManager>.Instance.Unlock();
			},
			()=>
			{
				SingletonBehaviour<UIManager>.Instance.Unlock();
			}
		);
	}

	private void UpdateView( int purchaseCrystal, int freeCrystal )
	{
		this.purchaseCrystalLabel.text = Localization.Format( "PurchaseHistoryView.CrystalAmount", purchaseCrystal );
		this.freeCrystalLabel.text = Localization.Format( "PurchaseHistoryView.CrystalAmount", freeCrystal );
	}

	public void OnBackButtonClicked()
	{
		if( this.navigation != null )
		{
			this.navigation.Back(true);
		}

	}
}
