/*
 * Tracks which shops should show a new badge. Each record holds an expiry 24 game hours ahead,
 * stored as text, and a flag set once the badge is dismissed. Refresh writes fresh records for
 * shops unlocked at each level gained, and Update brings records in line with the current level
 * and the facilities owned. ShouldShowNewIcon is true only before expiry while the flag is unset,
 * and HideNewIcon sets the flag.
 */
using System;
using System.Collections.Generic;

public class ShopRecord : StorageRecord
{
    public const int VERSION = 1;
    public bool showedNewIcon;
    public string endAt;
}

public class ShopStorage  : BaseStorage<ShopStorage, ShopRecord>
{
    public ShopStorage()
    {
    }

    public override int GetVersion()
    {
        return 1;
    }

    public static void Update( FacilityCollection facilities, int userLevel )
    {
        // Level 1 is skipped entirely, leaving its records untouched.
        if( userLevel == 1 )     return;

        var allowedShops = MstShop.FindAllByRequiredLevel( userLevel );

        List<int> ids = new List<int>();
        foreach( var shop in allowedShops )     ids.Add( shop.id );

        Cleanup( ids.ToArray() );

        foreach( var shop in allowedShops )
        {
            var record = GetOrCreate( shop.id );

            // Only records without an expiry get one, so an existing 24-hour window is not
            // restarted.
            if( record.endAt == null )      record.endAt = GameTime.Now.AddHours(24.0).ToString();

            if( record.showedNewIcon )      continue;

            var allowedAmount = shop.AllowedAmount( userLevel );
            var facilityAmount = 0;
            if( shop.category == ShopCategory.Animal )
            {
                facilityAmount = facilities.CountOfFacilitySlot( shop.purchasableId );
            }
            else
            {
                facilityAmount = facilities.CountOfFacility( shop.purchasableId );
            }

            // A shop whose owned count exactly equals its allowed amount gets its badge flag set;
            // animal shops count facility slots instead of facilities. For example, allowed 2 with
            // 2 owned sets the flag, while 1 owned leaves it alone.
            if( facilityAmount == allowedAmount )
            {
                record.showedNewIcon = true;
            }
        }
    }

    public static void Refresh( int beforeLevel, int afterLevel )
    {
        //  Invalidではない？
        if( beforeLevel <= 0 ) return;
        
        //  レベルが上がってない？
        if( beforeLevel >= afterLevel ) return;

        // Cleanup is given every shop id except decorations before the new levels' records are
        // written.
        Cleanup(Array.ConvertAll<MstShop, int>(MstShop.FindAllWIthoutDecoration(), shop => { return shop.id; }));

        // Before 2 and after 4 records the shops for levels 3 and 4.
        for( int tempLevel = beforeLevel + 1; tempLevel <= afterLevel; ++tempLevel )
        {
            var shops = MstShop.FindAllByRequiredLevel( tempLevel );
            
            foreach( var shop in shops )
            {
                Record( shop );
            }
        }
    }

    public static void Record( MstShop mstShop )
    {
        var record = GetOrCreate( mstShop.id );
        // Both fields are reset, so an existing record gets a new 24-hour window and its badge
        // shows again.
        record.endAt = GameTime.Now.AddHours(24.0).ToString();
        record.showedNewIcon = false;
    }

    public static bool ShouldShowNewIcon( MstShop mstShop )
    {
        if( Exist(mstShop.id) == false )    return false;

        var record = GetOrCreate( mstShop.id );
        if( record.endAt == null )     return false;

        // Both conditions are needed: a dismissed badge stays hidden before expiry, and an
        // undismissed one disappears after it.
        if( GameTime.Parse(record.endAt) > GameTime.Now && record.showedNewIcon == false )
        {
            return true;
        }

        return false;
    }

    public static void HideNewIcon( MstShop purchaseMstShop )
    {
        var record = GetOrCreate( purchaseMstShop.id );
        record.showedNewIcon = true;
    }
}
