/*
 * Wraps a collectible trophy for a business request helper. Initialize spawns a product object at
 * the given point and wires its tap to CollectTrophy. Collection locks the UI and calls the
 * model's Receive; the callback unlocks the UI, stores the returned points, and then either shows
 * a cut-in window or butler popup for gold or grants the points at once for silver. It then
 * destroys the product and reports to onCollect. Gold rewards are granted only after the window or
 * popup is dismissed.
 */
using System;
using UnityEngine;

public class MvpTrophy
{
	private BusinessRequestHelperModel model;
	private BusinessRequestModel request;

	private FacilityProduct facilityProduct;

	private System.Action<MvpTrophy> onCollect;

	private MvpCutinAvatarWindow window;
	private ButlerMessagePopup butlerPopup;

	/// <summary>
	/// Points from the last Receive; GetRewardPoint takes rank points from here and friend support
	/// points from its argument, which is the same object in every call shown.
	/// </summary>
	private BusinessRequestHelperModel.Point trophyPoint;

    public BusinessRequestHelperModel Model
    {
        get
        {
            return model;
        }
    }

    public FacilityProduct Product
    {
        get
        {
            return facilityProduct;
        }
    }

	public void Initialize(
        BusinessRequestHelperModel model, 
        GameObject pos, 
        int orderInLayer, 
        Action<MvpTrophy> onCollect)
	{
		this.model = model;
		this.onCollect = onCollect;
		facilityProduct = InstantiateProduct(pos);
		facilityProduct.InitializeMvpTrophy(orderInLayer, model.trophy, OnCollect);
	}

	public void CollectTrophy()
	{
		// An open window or popup blocks a second collection; both fields are set only inside the
		// Receive callback.
		if (window != null || butlerPopup != null)
		{
			return;
		}

        SingletonBehaviour<UIManager>.Instance.Lock(UIManager.LockType.Normal);
        model.Receive((point) => {

            SingletonBehaviour<UIManager>.Instance.Unlock();
            
            trophyPoint = point;

            switch(model.trophy)
            {
                case BusinessRequestHelperModel.Trophy.Gold:
                    // Gold: the cut-in window is shown when the avatar is still found by id or
                    // obFlg is set; otherwise a butler popup grants the points on confirm.
                    AvatarModel a = model.avatar == null? null: SingletonBehaviour< AvatarManager >.Instance.FindModelByID( model.avatar.id.Value );
                    
                    if (a != null || model.obFlg)
                    {
                        window = SingletonBehaviour<UIManager>.Instance.PresentUI<MvpCutinAvatarWindow>("CutinMvp");
                        window.InitializeMvp(CutinType.GetMvp, model.avatar, point.gainedFriendSupportPoint);

                        window.OnDisappeared = () =>
                        {
                        	// When the window brought no friend support point, a second butler
                        	// popup appears and grants rank points only on confirm.
                        	if( point.gainedFriendSupportPoint > 0 )
                            	GetRewardPoint(point);
                            else
                            {
                            	butlerPopup = ButlerMessagePopup.Generate(
                            			Localization.Get("MvpTrophy.ButlerMessageDialog.UnacquiredBestFriendPoint.Message"),
		                            	() => 
	                            	    {
	                            	    	GetRewardPoint(point);
	                            	    });
                            }
                        };
                    }
                    else
                    {
                        butlerPopup = ButlerMessagePopup.Generate(Localization.Get("MvpTrophy.ButlerMessageDialog.Message"), 
                        () =>
                        {
                            GetRewardPoint(point);
                        });
                    }
                    break;

                case BusinessRequestHelperModel.Trophy.Silver:
                    GetRewardPoint(point);
                    break;
            }

            // The product is removed and onCollect runs right after the UI opens, not after it
            // closes.
            UnityEngine.Object.Destroy(facilityProduct.gameObject);
            onCollect(this);
            
        });
        
	}

	private FacilityProduct InstantiateProduct(GameObject pos)
	{
		if (pos == null)
		{
			return null;
		}

		var prefab = SingletonBehaviour<SharedPrefab>.Instance.Find("FacilityProduct");
		GameObject obj = Util.InstantiateTo(pos, prefab);

		FacilityProduct	product    = obj.GetComponent<FacilityProduct>();
		return product;
	}

	public void OnCollect(FacilityProduct product)
	{
		CollectTrophy();
	}

	/// <summary>
	/// Rank points are always added; the best-friend icon appears only for a positive friend
	/// support point.
	/// </summary>
	private void GetRewardPoint(BusinessRequestHelperModel.Point point)
	{
		IngameController.Instance.IncreaseRankPoint(trophyPoint.rankPoint, Vector3.zero, IconLauncher.IconType.Homing);

		if (point.gainedFriendSupportPoint > 0)
			SingletonBehaviour<IconLauncher>.Instance.CreateHomingBestFriendPointIcon(Vector3.zero, point.gainedFriendSupportPoint);
	}
}
