/*
 * Holds one basket slot of a user's kiosk, which carries an item when mstItemId is nonzero or a
 * costume when mstCostumeId is nonzero, together with an amount and a price. A slot can be bought
 * by a player (purchased) or by an NPC at the server-set npcPurchasedAt time. Index lists a user's
 * slots, and Exhibition posts a listing and copies back the NPC time. Purchase, Collect and Delete
 * act on the slot through its id, and the static DisposeProduct sells a product to the server for
 * money.
 */
using System;
using UnityEngine;


public class KioskProductModel :BaseModel
{
    public static readonly string ResourcePath = "/api/kiosks";
    /// <summary>
    /// Bounds for an exhibited amount; this class exposes them but does not check amounts against
    /// them.
    /// </summary>
    public static readonly int ExhibitionItemAmountMin = 1;
    private static readonly int exhibitionItemAmountMax = 10;
	public static int ExhibitionItemAmountMax {
		get {
			return exhibitionItemAmountMax;
		}
	}

    /// <summary>
    /// Zero in the id fields and amount is how an empty slot reads, as IsItemType, IsCostumeType
    /// and IsExhibit show.
    /// </summary>
    public int basketNumber = 0;
    public int mstItemId = 0;
    public int mstCostumeId = 0;
    public int mstCostumeColorId = 0;
    public int amount = 0;
    public int price = 0;
    public bool purchased = false;
    public string purchasedUserName = null;
    /// <summary>
    /// Kept as a string and parsed with GameTime.Parse when IsNpcSold is read.
    /// </summary>
    public string npcPurchasedAt = null;

    public bool IsItemType
    {
        get { return this.mstItemId != 0; }
    }
    public bool IsCostumeType
    {
        get { return this.mstCostumeId != 0; }
    }
    public bool IsExhibit
    {
        // A type id alone is not enough: mstItemId 5 with amount 0 gives false.
        get { return (this.IsItemType || this.IsCostumeType) && this.amount != 0; }
    }
    public bool IsSold
    {
        get { return this.purchased; }
    }
	public bool IsNpcSold {
		get {
			// A player purchase takes precedence, so a slot bought by a player never reports an
			// NPC sale.
			if (this.purchased) {
				return false;
			}
			if (this.npcPurchasedAt == null) {
				return false;
			}
			// True only for a listed slot whose NPC time has been reached, i.e. the comparison
			// with now is zero or positive.
			if (IsExhibit && GameTime.Compare(GameTime.Now, GameTime.Parse(this.npcPurchasedAt)) >= 0) {
				return true;
			}
			return false;
		}
	}
    public int SellPrice {
        get { return this.price; }
    }

    public static void Index(int userId,
        Action<KioskProductModel[]> onSuccess = null,
        Action onError = null)
    {
        WWWForm param = new WWWForm();
        param.AddField("user_id", userId);

        // Fetches the slots of the user given by user_id; the error lambda calls onError when it
        // is given and returns true.
        Net.HTTP.GetAndParse<KioskProductModel[]>
        (
            ResourcePath,
            param,
            (KioskProductModel[] models)=>
            {
                if (onSuccess != null)
                {
                    onSuccess(models);
                }
            },
            null,
            (http) => {
                if (onError != null) onError();
                return true;
            }
        );
    }

    public void Exhibition(Action<KioskProductModel> onSuccess = null)
    {
        WWWForm param = new WWWForm ();
        param.AddField ("basket_number", this.basketNumber);
        param.AddField ("mst_item_id", this.mstItemId);
        param.AddField ("mst_costume_id", this.mstCostumeId);
        param.AddField ("mst_costume_color_id", this.mstCostumeColorId);
        param.AddField ("amount", this.amount);
        param.AddField ("price", this.price);
        Net.HTTP.PostAndParse<KioskProductModel>
        (
            ResourcePath,
            param,
            (k) => {
                // Only the NPC time is copied from the response; the other fields keep the values
                // this instance sent.
                this.npcPurchasedAt = k.npcPurchasedAt;
                if ( onSuccess != null )
                {
                    onSuccess(k);
                }
            }
        );
    }

    /// <summary>
    /// Local state changes only in the success callback; onSuccess is invoked without a null check,
    /// so callers pass an action, while onConflict goes to the HTTP layer as is.
    /// </summary>
    public void Purchase(string userName, Action onSuccess, Action<string> onConflict)
    {
        WWWForm param = new WWWForm ();
        param.AddField ("mst_item_id", this.mstItemId);
        param.AddField ("mst_costume_id", this.mstCostumeId);
        param.AddField ("mst_costume_color_id", this.mstCostumeColorId);
        param.AddField ("amount", this.amount);
        param.AddField ("price", this.price);

        Net.HTTP.Patch
        (
            ResourcePath + "/" + this.id + "/purchase",
            param,
            (http) => 
            {
                this.purchased = true;
                this.purchasedUserName = userName;
                // Clearing the NPC time keeps IsNpcSold false after a player purchase.
                this.npcPurchasedAt = null;
                onSuccess();
            },
            onConflict
        );
    }

    public void Collect(Action onSuccess = null)
    {
        WWWForm param = new WWWForm ();
        Net.HTTP.Patch
        (
            ResourcePath + "/" + this.id + "/collect",
            param,
            (http) => 
            {
                if ( onSuccess != null )
                {
                    onSuccess();
                }
            }
        );

        // These fields are cleared right after the request is sent rather than in its callback, so
        // the slot reads as empty at once; id and basketNumber are kept.
        this.mstItemId = 0;
        this.mstCostumeId = 0;
        this.mstCostumeColorId = 0;
        this.amount = 0;
        this.price = 0;
        this.purchased = false;
        this.purchasedUserName = null;
        this.npcPurchasedAt = null;
    }

    /// <summary>
    /// onSuccess is invoked without a null check, so callers must pass one.
    /// </summary>
    public void Delete(Action onSuccess, Action<string> onConflict)
    {
        WWWForm param = new WWWForm ();
        Net.HTTP.Delete
        (
            ResourcePath + "/" + this.id,
            param,
            (http) => 
            {
                onSuccess();
            },
            onConflict
        );
    }

    /// <summary>
    /// Response body of DisposeProduct, carrying the money returned by the server.
    /// </summary>
    public struct DisposeResult {
        public int money;
    }

	public static void DisposeProduct(MstProduct product, int? mstCostumeColorId, int amount, Action<DisposeResult> onSuccess) {
		var param = new WWWForm ();
		param.AddField ("mst_product_id", product.id);
		// A costume colour is sent only when one is given.
		if (mstCostumeColorId.HasValue) {
			param.AddField ("mst_costume_color_id", mstCostumeColorId.Value);
		}
		param.AddField ("amount", amount);

		Net.HTTP.DeleteAndParse<DisposeResult>
		(
			(ResourcePath + "/dispose"),
			param,
			(result) => {
				onSuccess(result);
			}
		);
	}
}
