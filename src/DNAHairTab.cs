using System;
using UnityEngine;

/// <summary>
/// The front/back switch of the hair traits. OnTabChanged reports a change of side.
/// </summary>
public class DNAHairTab : MonoBehaviour
{
	public enum DNAHairTabType
	{
		FrontHair,
		BackHair
	}

	[SerializeField]
	private GameObject frontActiveObj;

	[SerializeField]
	private GameObject backActiveObj;

	private DNAHairTabType currentDNAHairTabType = DNAHairTabType.FrontHair;

	public Action<DNAHairTabType> OnTabChanged;

	/// <summary>
	/// Starts on the front hair without reporting a change.
	/// </summary>
	public void Initialize()
	{
		currentDNAHairTabType = DNAHairTabType.FrontHair;
		UpdateView();
	}

	public void OnFrontHairTab()
	{
		ChangeTab(DNAHairTabType.FrontHair);
	}

	public void OnBackHairTab()
	{
		ChangeTab(DNAHairTabType.BackHair);
	}

	private void ChangeTab(DNAHairTabType type)
	{
		if (currentDNAHairTabType == type)
		{
			return;
		}
		currentDNAHairTabType = type;
		UpdateView();
		if (OnTabChanged != null)
		{
			OnTabChanged(type);
		}
	}

	private void UpdateView()
	{
		frontActiveObj.SetActive(currentDNAHairTabType == DNAHairTabType.FrontHair);
		backActiveObj.SetActive(currentDNAHairTabType == DNAHairTabType.BackHair);
	}
}
