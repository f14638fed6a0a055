/*
 * Fills one row of the facility bonus list: the facility's shop name and image, its signed point
 * value, and how many of that facility the player owns against its cap.
 */
using UnityEngine;

public class KingTrendListItem : MonoBehaviour
{
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel pointLabel;
	[SerializeField] UILabel countLabel;
	[SerializeField] UILabel countMaxLabel;
	[SerializeField] UI2DSprite decoSprite;

	public void Initialize(EvtBalloonKingTrend ebkt)
	{
		//名前と画像
		MstShop mstShop = MstShop.FindByFacilityID( ebkt.mstFacilityId );
		nameLabel.text = mstShop.Name;

		SingletonBehaviour<AssetManager>.Instance.Get<Sprite>(mstShop.imagePath,
			(sprite) =>
			{
				this.decoSprite.sprite2D = sprite;
			});

		int count = SingletonBehaviour<FacilityManager>.Instance.CountOfFacility(ebkt.mstFacilityId);

		//文言作成
		SetPointLabel(ebkt.point);
		SetCountLabel(count, ebkt.amountMax);
	}

	/// <summary>
	/// The two-section format always shows a sign: 5 becomes "+5", -5 stays "-5", and 0 shows "+0".
	/// </summary>
	private void SetPointLabel(int point)
	{
		pointLabel.text = point.ToString("+0;-0");
	}

	/// <summary>
	/// Below the cap the count goes in countLabel; at or above it, countMaxLabel is shown instead.
	/// For example, 3 owned with a cap of 3 shows "3/3" in the max label.
	/// </summary>
	private void SetCountLabel(int count, int countMax)
	{
		if (count < countMax)
		{
			countLabel.gameObject.SetActive(true);
			countMaxLabel.gameObject.SetActive(false);
			countLabel.text = string.Format("{0}/{1}", count, countMax);
		}
		else
		{
			countLabel.gameObject.SetActive(false);
			countMaxLabel.gameObject.SetActive(true);
			countMaxLabel.text = string.Format("{0}/{1}", count, countMax);
		}
	}
}
