/*
 * Asks the player for an age bracket and reports it through OnVerified together with a price. The
 * two younger brackets first go through a confirm dialog whose OK handler fetches that price from
 * the user's receipt, while the oldest bracket reports at once with 0.
 */
using System;

public class AgeVerificationView : BaseUI
{
	public enum Age
	{
		Under16 = 0,
		Under19 = 1,
		Over20 = 2
	}

	private ConfirmDialog confirmDialog;

	private Age selectedAge;

	public Action<Age, int> OnVerified;

	public void OnUnder16ButtonClicked()
	{
		selectedAge = Age.Under16;
		ConfirmParentAgree();
	}

	public void OnUnder19ButtonClicked()
	{
		selectedAge = Age.Under19;
		ConfirmParentAgree();
	}

	public void OnOver20ButtonClicked()
	{
		selectedAge = Age.Over20;
		OnVerified(Age.Over20, 0);
	}

	private void ConfirmParentAgree()
	{
		// Only the first call presents the dialog and wires its OK handler, since the field is set
		// here and never cleared in this class; later clicks only change selectedAge, which
		// CheckPurchaceLimit reads.
		if (confirmDialog == null)
		{
			confirmDialog = UIManager.Instance.PresentUI<ConfirmDialog>("AgeConfirmDialog");
			confirmDialog.onOK = CheckPurchaceLimit;
		}
	}

	private void CheckPurchaceLimit(ConfirmDialog dialog)
	{
		// The UI stays locked until Receipt calls back, and the callback unlocks before reporting.
		UIManager.Instance.Lock(UIManager.LockType.Normal);
		GameController.Instance.User.Receipt(delegate(int price)
		{
			UIManager.Instance.Unlock();
			OnVerified(selectedAge, price);
		});
	}

	/// <summary>
	/// Maps a bracket to a limit: 5000 for Under16, 10000 for Under19, and -1 for any other value,
	/// including Over20.
	/// </summary>
	public static int PurchaseLimit(Age age)
	{
		return age switch
		{
			Age.Under16 => 5000, 
			Age.Under19 => 10000, 
			_ => -1, 
		};
	}
}
