/*
 * List entry showing a shop record's name and description and an image loaded asynchronously into
 * the icon. An action icon is shown only when the linked facility reports IsActionDecoration.
 */
using UnityEngine;

public class RouletteListItem : MonoBehaviour {
	[SerializeField] UILabel titleLabel;
	[SerializeField] UILabel detailLabel;
	[SerializeField] UI2DSprite icon;
	[SerializeField] GameObject actionIcon;
	MstShop mstShop;


	// -------------------- Initializer --------------------
	public void Initialize (MstShop mstShop) {
		this.mstShop = mstShop;
		UpdateView ();
	}
	void UpdateView () {
		titleLabel.text = mstShop.Name;
		detailLabel.text = mstShop.description;
		AssetManager.Instance.Get <Sprite> (mstShop.imagePath, (Sprite s) => {
			icon.sprite2D = s;
		});
		actionIcon.SetActive (mstShop.MstFacility.IsActionDecoration ());
	}
}
