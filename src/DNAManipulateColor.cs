/*
 * Shows one trait color as a selectable list entry. Start tints the sprite on colorView with the
 * assigned master color. CheckSelect stores the selection and refreshes the view, which shows the
 * checked marker and hides the Background child while selected.
 */
using UnityEngine;

public class DNAManipulateColor : MonoBehaviour {

	// ベースマスターカラーデータ
	[SerializeField] private MstAvatarTraitColor  mstTraitColor;
	public MstAvatarTraitColor MstAvatarTraitColor { get { return this.mstTraitColor; } set { mstTraitColor = value; } }
	// ステータス関係
	[SerializeField] private int tabIndex;               // TabIndex（AvatarDNA.Category）の何番目か
	public int TabIndex { get { return this.tabIndex; } set { tabIndex = value; } }	
	[SerializeField] private bool selected;              // 選択されているか
	public bool Selected { get { return this.selected; } set { selected = value; } }
	public enum OddEyeState{
		Non,
		Left,
		Right,
	}
	[SerializeField] private  OddEyeState oddEyeState;
	public OddEyeState OddEye { get { return this.oddEyeState;} set { oddEyeState = value;} }
	// 部品
	[SerializeField] GameObject colorView;
	[SerializeField] GameObject checkedView;
	
	[SerializeField]
	public GameObject leftOddEteView;
	[SerializeField]
	public GameObject rightOddEteView;
	
	
	
	
	
	public void Initialize() {
	}
	
	void Start() {
		this.colorView.GetComponent<UISprite>().color = this.mstTraitColor.Color;
	}
	
	public void OnColorItemButton() {
	}
	
	/// <summary>
	/// 選択されているか返す
	/// </summary>
	public void CheckSelect(bool s)
	{
		this.selected = s;
		this.UpdateView();
	}
	
	public void UpdateView() {
		this.checkedView.SetActive(this.selected);
		// A child named Background must exist under this object, because FindChild is dereferenced
		// directly; it is shown only while the entry is not selected.
		this.transform.FindChild ("Background").gameObject.SetActive (!this.selected);
	}
}
