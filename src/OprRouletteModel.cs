/*
 * Describes the roulette published in Opr.Instance: its prices, active window, prize wheel and
 * limited shop lineup. Play posts to the server with no form and passes the parsed prize and
 * facility result through.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OprRoulettePrize
{
    public int wheelIndex;
    public int mstShopId;

    public MstShop MstShop { get { return MstShop.FindByID(this.mstShopId); } }
}

public class OprRoulette
{
    public int price;
    public int discountedPrice;
    public int discountPlayCount;
    public string imagePath;
    public string bannerImagePath;
    public GameTime startAt;
    public GameTime endAt;
    public OprRoulettePrize[] roulettePrizes;
    public int[] limitedMstShops;

    public class Result
    {
        public OprRoulettePrize prize;
        public FacilityModel decorationFacility;
    }

    public bool IsActive()
    {
        // Both ends are inclusive, unlike the crystal increase window.
        return this.startAt <= GameTime.Now && GameTime.Now <= this.endAt;
    }

    public static OprRoulette Current { get { return Opr.Instance.roulette; } }

    public void Play(Action<OprRoulette.Result> onSuccess, Action<string> onConflict)
    {
        Action<Result> onSuccess1 = result =>
        {
            if (onSuccess != null) onSuccess(result);
        };

        Net.HTTP.PostAndParse<Result>("/api/roulette/play", null, onSuccess1, onConflict);
    }

    /// <summary>
    /// Example: with discountPlayCount 3, play counts 0, 1 and 2 are discounted, and count 3 pays
    /// the full price.
    /// </summary>
    public bool Discounted(int userPlayCount)
    {
        return userPlayCount < this.discountPlayCount;
    }

    public int Price(int userPlayCount)
    {
        if (this.Discounted(userPlayCount)) return this.discountedPrice;
        return price;
    }

    public List<MstShop> LimitedMstShops
    {
        // Builds a new list on each access. Ids with no MstShop are skipped, so the count can be
        // lower than limitedMstShops.
        get
        {
            List<MstShop> lineup = new List<MstShop>();
            foreach (int mstShopId in this.limitedMstShops)
            {
                MstShop mstShop = MstShop.FindByID(mstShopId);
                if (mstShop != null) lineup.Add(mstShop);
            }
            return lineup;
        }
    }
}
