/*
 * Shows one adoption candidate from an NpcAvatarModel: Initialize stores the model and fills the
 * name, age with a "歳" suffix, a gender icon and four stat texts. Start later builds the avatar
 * panel from the stored model, so Initialize must run before Start. The OK button calls
 * OnAdoptedChildButton, which hands the model and this item to onAdoptedChild, and ButtonPushOff
 * disables that button.
 */
using UnityEngine;
using System;

/// <summary>
/// islandに養子を招いた結果を表示するアイテム
/// </summary>
public class AdoptedChildItem : MonoBehaviour
{
	private NpcAvatarModel avatarModel;

	private AvatarPanel avatarPanel;
	
	[SerializeField]
	private Prefab uiAvatarPrefab;
	
	[SerializeField]
	private GameObject uiAvatarPos;
	
	[SerializeField]
	private UILabel avatarNameLabel;
	
	[SerializeField]
	private UILabel ageLabel;
	
	[SerializeField]
	private GameObject maleIcon;
	
	[SerializeField]
	private GameObject femaleIcon;

	[SerializeField]
	private UILabel physicalLabel;
	
	[SerializeField]
	private UILabel intellectLabel;
	
	[SerializeField]
	private UILabel personalityLabel;
	
	[SerializeField]
	private UILabel charmLabel;

	[SerializeField]
	private UIButton okButton;
	
	/// <summary>
	/// OKボタンタップ時のアクション
	/// </summary>
	public Action<NpcAvatarModel, AdoptedChildItem> onAdoptedChild;

	/// <summary>
	/// Passed to the avatar panel in Start as its scale.
	/// </summary>
	[SerializeField]
	private float avatarScale = 1.4f;
	
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="avatar">Avatar.</param>
	public void Initialize(NpcAvatarModel avatar)
	{
		//タップした時の準備
		this.avatarModel = avatar;

		//名前
		this.avatarNameLabel.text = avatar.name;
		
		//年齢
		this.ageLabel.text = avatar.AgeToString() + "歳";
		
		//性別
		if (avatar.gender == AvatarModel.Gender.Male) {
			// Exactly one icon stays visible; any gender other than Male shows the female icon.
			this.maleIcon.SetActive(true);
			this.femaleIcon.SetActive(false);
		} else {
			this.maleIcon.SetActive(false);
			this.femaleIcon.SetActive(true);
		}
		
		// Reads from the stored field, which holds the same model as avatar at this point.
		this.physicalLabel.text = avatarModel.VitalityText;
		this.intellectLabel.text = avatarModel.IntelligenceText;
		this.personalityLabel.text = avatarModel.PersonalityText;
		this.charmLabel.text = avatarModel.CharmText;
	}
	
	private void Start()
	{
		// The panel is built here rather than in Initialize and receives avatarModel as it is at
		// this moment; if Initialize has not run yet, it receives null.
		GameObject DummyGo = Util.InstantiateTo (this.uiAvatarPos, this.uiAvatarPrefab);
		this.avatarPanel = DummyGo.GetComponent<AvatarPanel> ();
		this.avatarPanel.Initialize (this.avatarScale, this.avatarModel);
	}

	public bool IsReady {
		get {
			// Valid only after Start has created the panel; before that avatarPanel is null.
			return this.avatarPanel.IsReady;
		}
	}
	
	public void OnAdoptedChildButton()
	{
		// With no listener assigned the tap does nothing.
		if (this.onAdoptedChild != null) {
			this.onAdoptedChild (this.avatarModel, this);
		}
	}
	
	public void ButtonPushOff()
	{
		this.okButton.isEnabled = false;
	}
}
