/*
 * Shows a row of skill stars. Clear resets every star to its empty look. The family and personal
 * levels then switch on the family or personal mark of the first stars, using the "other" variants
 * when the stored flags ask for them.
 */
using UnityEngine;
using System;

public class SkillStars : MonoBehaviour
{
	#region エディタ設定
	[SerializeField]
	private Star[] stars;

	[Serializable]
	public class Star{
		public GameObject none;
		public GameObject mine;
		public GameObject other;
		public GameObject family;
		public GameObject otherFamily;
	}
	#endregion
	#region メンバー変数
	private bool dispOther;

	private bool dispOtherFamily;
	#endregion
	#region 設定
	public void ReceiveSettings(int? familyLevel = null, bool otherFamily = false, int? personalLevel = null, bool other = false)
	{
		this.dispOther = other;
		this.dispOtherFamily = otherFamily;

		Clear();
		if(familyLevel != null){
			SetFamilyLevel((int)familyLevel);
		}
		if(personalLevel != null){
			SetPersonalLevel((int)personalLevel);
		}
	}
	
	public void Clear()
	{
		foreach(var star in stars){
			star.none.SetActive(true);
			star.mine.SetActive (false);
			star.other.SetActive (false);
			star.family.SetActive (false);
			star.otherFamily.SetActive (false);
		}
	}

	/// <summary>
	/// Lights stars[0] through stars[level-1], so level must not exceed stars.Length; zero or less
	/// lights none. Example: level 2 with dispOtherFamily true activates otherFamily and
	/// deactivates family on the first two stars.
	/// </summary>
	public void SetFamilyLevel(int level)
	{
		for (int i = 0; i < level; i++)
		{
			this.SetFamilyStar(stars[i], true);
		}
	}

	public void SetPersonalLevel(int level)
	{
		for (int i = 0; i < level; i++)
		{
			this.SetPersonalStar(stars[i], true);
		}
	}
	#endregion
	#region set用プライベート
	private void SetFamilyStar(Star star, bool flag)
	{
		star.family.SetActive(this.dispOtherFamily ? false : flag);
		star.otherFamily.SetActive(this.dispOtherFamily ? flag : false);
	}

	private void SetPersonalStar(Star star, bool flag)
	{
		star.mine.SetActive(this.dispOther ? false : flag);
		star.other.SetActive(this.dispOther ? flag : false);
	}
	#endregion
}
