/*
 * One money purchase entry that shows an amount and a price, each with a text suffix, and reports
 * clicks to its owner.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;

public class MoneyChargeContent : MonoBehaviour
{
	[SerializeField]
	UILabel amountLabel;

	[SerializeField]
	UILabel payLabel;

	Action<MoneyChargeContent> onButtonClick;

	public int MoneyAmount{
		get{
			int amount;
			// Reads the number back from the label by dropping every non-digit. For example, "30"
			// plus its suffix gives 30, and if nothing parses, TryParse leaves 0.
			Regex regex = new Regex("[^0-9]");
			string aftereRemove = regex.Replace(amountLabel.text, string.Empty);
			int.TryParse(aftereRemove, out amount);
			return amount;
		}
	}

	public int Pay{
		get{
			int pay;
			Regex regex = new Regex("[^0-9]");
			string aftereRemove = regex.Replace(payLabel.text, string.Empty);
			int.TryParse(aftereRemove, out pay);
			return pay;
		}
	}

	public void Initialize(int amount, int pay, Action<MoneyChargeContent> onClickContent)
	{
		this.amountLabel.text   = amount.ToString() + "お金";
		this.payLabel.text      = pay.ToString() + "ダイアモンド";
		this.onButtonClick      = onClickContent;
	}

	public void OnButtonClicked()
	{
		if(onButtonClick != null)
			onButtonClick(this);
	}
}
