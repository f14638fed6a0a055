using System;
using UnityEngine;

/// <summary>
/// A button with a crystal price. A tap asks for the crystals with a UseDiamondWindow; once they
/// are paid, okOnClickListener gets the price and the method that applies it.
/// </summary>
public class UseDiamondButton : MonoBehaviour
{
	[SerializeField]
	private UILabel crystalLabel;

	public string dialogMessage;

	public string okButtonText;

	public string cancelButtonText;

	public Action<int, Action<int, Vector3>> okOnClickListener;

	private int needCrystal;

	private UseDiamondWindow window;

	public void Initialize(int needCrystal)
	{
		this.needCrystal = needCrystal;
		crystalLabel.text = needCrystal.ToString();
	}

	public void OnClick()
	{
		// Only one confirmation at a time.
		if (window != null)
		{
			return;
		}
		window = UseDiamondWindow.Generate(dialogMessage, needCrystal, okButtonText, cancelButtonText);
		window.onUseCrystal = (Action<int, Vector3> applyMethod) =>
		{
			if (okOnClickListener != null)
			{
				okOnClickListener(needCrystal, applyMethod);
			}
		};
	}
}
