/*
 * Tracks how many of one master item the user holds, keeping the count between 0 and AmountMax and
 * flagging items never obtained. The master item and product records are looked up by mstItemId on
 * first access and cached in private fields. IsAvailable decides whether an avatar may use the
 * item in three steps: a category range check, a gender restriction, then a comparison of the
 * matching ability or skill against the item's limitValue. Vend and Index call the server under
 * ResourcePath, and Vend raises the local count before its POST is sent.
 */
using UnityEngine;

public class ItemModel : BaseModel
{
    /// <summary>
    /// Base route shared by EntryPoint, Index and Vend, which appends "/vend".
    /// </summary>
    private static readonly string ResourcePath = "/api/items";

    public int mstItemId;
    public int amount;
    //一度もGETしていない状態
    private bool isUngained;
    public bool IsUngained
    {
        get { return this.isUngained; }
        set { this.isUngained = value; }
    }

    /// <summary>
    /// Upper bound used by both the increase and decrease clamps.
    /// </summary>
    public static readonly int AmountMax = 999999999;

    public override string EntryPoint ()
    {
        return ResourcePath;
    }

    public void IncreaseAmount(int v)
    {
        // The sum is clamped, so 999999990 + 20 is stored as 999999999, and a negative v that
        // would go below zero stores 0.
        this.amount = Mathf.Clamp (this.amount + v, 0, AmountMax);
        this.isUngained = false;
    }

    public void DecreaseAmount(int v)
    {
        // Clamped at zero, so amount 3 minus 5 is stored as 0 rather than -2.
        this.amount = Mathf.Clamp (this.amount - v, 0, AmountMax);
    }

    public bool IsEnough(int useAmount)
    {
        // An equal count is enough: amount 5 with useAmount 5 gives true.
        return this.amount >= useAmount;
    }

    /// <summary>
    /// Cache for the MstItem property; IsAvailable reads it directly once the property has filled
    /// it.
    /// </summary>
    private MstItem _mstItem;

    public MstItem MstItem
    {
        get
        {
            // A null lookup result is not cached, so the search runs again on the next access.
            if (this._mstItem == null)
            {
                this._mstItem = MstItem.FindByID (this.mstItemId);
            }
            return this._mstItem;
        }
    }

    private MstProduct _mstProduct;

    public MstProduct MstProduct
    {
        get
        {
            if (this._mstProduct == null)
            {
                // The product is found through the item id, not a product id.
                this._mstProduct = MstProduct.FindByProductIdAsItem (this.mstItemId);
            }
            return this._mstProduct;
        }
    }

    /**
     * アイテム(Avatarがアイテムを使うとき)
     */
    public bool IsAvailable(AvatarModel avatar)
    {
        // Stays false unless a matching category case below sets it.
        bool activate = false;

        // Reads the MstItem property, which loads and caches the master data for the checks below.
        if (avatar == null || this.MstItem == null) {
            return (false);
        }
        // アイテムでなかった場合は終了
        if (this._mstItem.category < ItemCategory.VitalityCommon || this._mstItem.category > ItemCategory.TailoringFemale)
        {
            return (false);
        }
        // 男性専用アイテム・女性専用アイテムのフィルター
        var genderOk = true;
        // Male-only is tested first, so an item flagged both ways is checked only against Male.
        if (_mstItem.IsUsableOnlyMale)
        {
            genderOk = (avatar.gender == AvatarModel.Gender.Male);
        } else if (_mstItem.IsUsableOnlyFemale)
        {
            genderOk = (avatar.gender == AvatarModel.Gender.Female);
        }
        if (genderOk == false)
        {
            return (false);
        }
        // 数値的なフィルター
        switch (this._mstItem.category) {
        case ItemCategory.VitalityCommon:
        case ItemCategory.VitalityMale:
        case ItemCategory.VitalityFemale:
            activate = (avatar.ability.vitality < this._mstItem.limitValue);
            break;
        case ItemCategory.IntelligenceCommon:
        case ItemCategory.IntelligenceMale:
        case ItemCategory.IntelligenceFemale:
            activate = (avatar.ability.intelligence < this._mstItem.limitValue);
            break;
        case ItemCategory.CharmCommon:
        case ItemCategory.CharmMale:
        case ItemCategory.CharmFemale:
            activate = (avatar.ability.charm < this._mstItem.limitValue);
            break;
        case ItemCategory.PersonalityCommon:
        case ItemCategory.PersonalityMale:
        case ItemCategory.PersonalityFemale:
            // The sign of power picks the direction: a positive power is usable while personality
            // is below the limit, and zero or negative while it is above, e.g. power -3, limit 20,
            // personality 25 gives true.
            if (this._mstItem.power > 0)
            {
                activate = (avatar.ability.personality < this._mstItem.limitValue);
            }
            else
            {
                activate = (avatar.ability.personality > this._mstItem.limitValue);
            }
            break;
        case ItemCategory.FarmingCommon:
        case ItemCategory.FarmingMale:
        case ItemCategory.FarmingFemale:
            activate = (avatar.skill.FarmingLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.FishingCommon:
        case ItemCategory.FishingMale:
        case ItemCategory.FishingFemale:
            activate = (avatar.skill.FishingLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.HuntingCommon:
        case ItemCategory.HuntingMale:
        case ItemCategory.HuntingFemale:
            activate = (avatar.skill.HuntingLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.MiningCommon:
        case ItemCategory.MiningMale:
        case ItemCategory.MiningFemale:
            activate = (avatar.skill.MiningLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.SmithingCommon:
        case ItemCategory.SmithingMale:
        case ItemCategory.SmithingFemale:
            activate = (avatar.skill.SmithingLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.CookingCommon:
        case ItemCategory.CookingMale:
        case ItemCategory.CookingFemale:
            activate = (avatar.skill.CookingLevel < this._mstItem.limitValue);
            break;
        case ItemCategory.TailoringCommon:
        case ItemCategory.TailoringMale:
        case ItemCategory.TailoringFemale:
            activate = (avatar.skill.TailoringLevel < this._mstItem.limitValue);
            break;
        // Reached by any in-range category value not listed above.
        default:
            activate = false;
            break;
        }
        return (activate);
    }

    /**
     * アイテムを販売
     */
    public void Vend(int requireAmount, int? mstFacilityId, System.Action onSuccess = null)
    {
        var mstItem = this.MstItem;

        var user = GameController.Instance.User;
        // Cost is the unit crystal times the count, e.g. 30 × 4 = 120; if the user has less, the
        // method returns with no callback and no request, and it does not deduct crystal itself.
        if (user.Crystal < (mstItem.crystal * requireAmount))
        {
            return;
        }
        // The local count rises and isUngained clears before the POST is sent, and this method
        // does not undo it.
        IncreaseAmount (requireAmount);

        WWWForm param = new WWWForm ();
        param.AddField ("mst_item_id", this.mstItemId);
        param.AddField ("amount", requireAmount);
        // The facility id is sent only when the caller supplies one.
        if (mstFacilityId.HasValue)
        {
            param.AddField ("mst_facility_id", mstFacilityId.Value);
        }

        // Only a success callback is passed here; onSuccess runs after the response arrives.
        Net.HTTP.Post
        (
            ResourcePath + "/" + "vend",
            param,
            (http) => 
            {
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
        );
    }

    public static void Index(System.Action<ItemModel[]> onSuccess = null,
        System.Action onError = null)
    {
        System.Action<ItemModel[]> handler = (ItemModel[] models)=>
        {
            if (onSuccess != null)
            {
                onSuccess(models);
            }
        };
        // Sends no parameters; the error lambda calls onError when it is given and returns true to
        // the HTTP layer.
        Net.HTTP.GetAndParse<ItemModel[]>
        (
            ResourcePath,
            null,
            handler,
            null,
            (http) =>
            {
                if (onError != null) onError();
                return true;
            }
        );

    }

}
