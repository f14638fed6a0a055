using System;
using UnityEngine;

/// <summary>
/// The left/right switch of the eye colours. OnTabChanged reports a change of side.
/// </summary>
public class DNAEyeTab : MonoBehaviour
{
	public enum DNAEyeTabType
	{
		Left,
		Right
	}

	[SerializeField]
	private GameObject leftActiveObj;

	[SerializeField]
	private GameObject rightActiveObj;

	private DNAEyeTabType currentDNAEyeTabType = DNAEyeTabType.Left;

	public Action<DNAEyeTabType> OnTabChanged;

	public DNAEyeTabType CurrentDNAEyeTabType
	{
		get
		{
			return currentDNAEyeTabType;
		}
	}

	/// <summary>
	/// Starts on the left eye without reporting a change.
	/// </summary>
	public void Initialize()
	{
		currentDNAEyeTabType = DNAEyeTabType.Left;
		UpdateView();
	}

	public void OnLeftTab()
	{
		ChangeTab(DNAEyeTabType.Left);
	}

	public void OnRightTab()
	{
		ChangeTab(DNAEyeTabType.Right);
	}

	private void ChangeTab(DNAEyeTabType type)
	{
		if (currentDNAEyeTabType == type)
		{
			return;
		}
		currentDNAEyeTabType = type;
		UpdateView();
		if (OnTabChanged != null)
		{
			OnTabChanged(type);
		}
	}

	private void UpdateView()
	{
		leftActiveObj.SetActive(currentDNAEyeTabType == DNAEyeTabType.Left);
		rightActiveObj.SetActive(currentDNAEyeTabType == DNAEyeTabType.Right);
	}
}
