/*
 * Shows one random tip from the serialized tip data on its label when the view starts.
 */
using UnityEngine;

/// <summary>
/// ローディング中のTIPS表示
/// </summary>
public class LoadingTipsView : BaseUI
{
	#region Monobehaviour methods

	private void Start()
	{
		this.tipsLabel.text = tips.GetRandom();
	}
	
	#endregion

	[SerializeField]
	private UILabel tipsLabel;

	[SerializeField]
	private TipsData tips;
}
