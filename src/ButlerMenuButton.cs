/*
 * Menu button: Initialize shows or hides the crystal-cost ribbon and sets the caption, and a click
 * calls whatever OnButtonClicked holds.
 */
using System;
using UnityEngine;

public class ButlerMenuButton : MonoBehaviour {
	[SerializeField]
	private UILabel buttonLabel;
	[SerializeField]
	private GameObject needCrystalRibbonObj;
	public Action OnButtonClicked;

	/// <summary>
	/// 初期化をします
	/// </summary>
	/// <param name="isNeedCrystal">クリスタルが必要かどうか</param>
	/// <param name="buttonText">ボタンに表示させたい文言</param>
	public void Initialize(bool isNeedCrystal, string buttonText)
	{
		needCrystalRibbonObj.SetActive(isNeedCrystal);
		buttonLabel.text = buttonText;
	}

	#region UGUI callback

	public void OnClick()
	{
		// Clicks before a handler is assigned are ignored.
		if (OnButtonClicked != null)
		    OnButtonClicked();
	}
    #endregion
}
