using UnityEngine;

/// <summary>
/// The butler asks to pay coins. It only shows the price: the caller's onOK checks the money and
/// pays, so a cancel or close pays nothing.
/// </summary>
public class ButlerUseMoneyWindow : ConfirmDialog
{
	[SerializeField]
	private GameObject NGUIAvatar;

	[SerializeField]
	private UILabel moneyAmountLabel;

	public static ButlerUseMoneyWindow GenerateDialog(int needMoney, string message, string okString, string cancelString = null)
	{
		ButlerUseMoneyWindow window = UIManager.Instance.PresentUI<ButlerUseMoneyWindow>("ButlerUseMoneyWindow");
		window.Initialize(needMoney, message, okString, cancelString);
		return window;
	}

	private void Initialize(int needMoney, string message, string okString, string cancelString)
	{
		UpdateView(message, okString, cancelString);
		moneyAmountLabel.text = needMoney.ToString();
		AvatarManager.Instance.AcquireNGUIAvatar(AvatarModel.Dummy.Butler, NGUIAvatar, 0, false, false);
	}
}
