/*
 * Shows one candidate couple as a selectable row, with the wife on the left and the husband on the
 * right. Each side shows a name, a localized age suffix, a fixed gender icon and an avatar plane
 * built from one shared prefab. The owning window sets IsSelect, which stores the flag and shows
 * or hides the highlight. Taps reach the window through onTap, with this item as the argument.
 */
using System;
using UnityEngine;

/// <summary>
///結婚する夫婦を選択するアイテム
/// </summary>
public class MarriedCoupleSelectItem : MonoBehaviour
{
	[SerializeField]
	private UILabel leftAvatarNameLabel;

	[SerializeField]
	private UILabel leftAvatarAgeLabel;

	[SerializeField]
	private GameObject leftAvatarMaleIcon;

	[SerializeField]
	private GameObject leftAvatarFemaleIcon;

	[SerializeField]
	private GameObject uiLeftAvatarPos;

	[SerializeField]
	private UILabel rightAvatarNameLabel;

	[SerializeField]
	private UILabel rightAvatarAgeLabel;

	[SerializeField]
	private GameObject rightAvatarMaleIcon;

	[SerializeField]
	private GameObject rightAvatarFemaleIcon;

	[SerializeField]
	private GameObject uiRightAvatarPos;

	[SerializeField]
	private Prefab uiAvatarPlanePrefab;

	[SerializeField]
	private GameObject selectSpriteObj;

	[SerializeField]
	private UIButton button;

	private AvatarCouple couple;

	private	bool	selected;

	public Action<MarriedCoupleSelectItem> onTap;

	public AvatarCouple AvatarCouple {
		get {
			return this.couple;
		}
	}

	public bool IsSelect {
		get {
			return this.selected;
		}
		set {
			this.selected = value;
			// The highlight object is switched together with the flag, so the two never differ
			// once set through this property.
			this.selectSpriteObj.SetActive (value);
		}
	}

	public bool IsDisable {
		get {
			// Works on whatever UIButton GetComponent finds on this GameObject, not on the
			// serialized button field. It reads and writes that component's enabled flag, so true
			// means enabled.
			return GetComponent<UIButton>().enabled;
		}
		set {
			GetComponent<UIButton>().enabled = value;
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="couple">Couple.</param>
	public void Initialize (AvatarCouple couple)
	{
		this.couple = couple;

		var planePrefab = uiAvatarPlanePrefab;

		//左のアバター（女性）
		leftAvatarNameLabel.text = couple.wife.name;
		leftAvatarAgeLabel.text = couple.wife.Age + Localization.Get ("AvatarSelectWindow.Age");
		//ハードコーディングだが、左は女性確定なのでコードで。
		leftAvatarMaleIcon.SetActive(true);
		// The left side always holds the wife, so the male icon ends hidden and the female icon
		// ends shown, whatever the data says.
		leftAvatarMaleIcon.SetActive(false);
		leftAvatarFemaleIcon.SetActive(true);
		// Each side gets its own instance of the same plane prefab under its own anchor.
		var leftAvatarPlaneGo = Util.InstantiateTo (this.uiLeftAvatarPos, planePrefab);
		var leftUIAvatar = leftAvatarPlaneGo.GetComponent<UIAvatar>();
		leftUIAvatar.ReceiveSetting(couple.wife,null,false,null,false);

		//右のアバター（男性）
		rightAvatarNameLabel.text = couple.husband.name;
		rightAvatarAgeLabel.text = couple.husband.Age + Localization.Get ("AvatarSelectWindow.Age");

		rightAvatarMaleIcon.SetActive(true);
		rightAvatarFemaleIcon.SetActive(false);
		var rightAvatarPlaneGo = Util.InstantiateTo(this.uiRightAvatarPos,planePrefab);
		var rightUIAvatar = rightAvatarPlaneGo.GetComponent<UIAvatar>();
		rightUIAvatar.ReceiveSetting(couple.husband,null,false,null,false);
	}
	
	/// <summary>
	/// タップ時アクション
	/// </summary>
	public void OnTap ()
	{
		// With no listener assigned the tap does nothing.
		if (this.onTap != null) {
			this.onTap.Invoke (this);
		}
	}
}
