/*
 * Keeps operation data such as discounts, discount receipts, crystal increases and the roulette in
 * one static instance. Load refetches the whole set and sets IsReady once the reply is handled.
 * Discounts refreshes only the three lists.
 */
using ZaldeTia;
using System;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class Opr : BaseModel
{
	private static Opr opr;

	private static bool isReady = false;

	public List<OprDiscount> discounts;

	public List<OprDiscountReceipt> discountReceipts;

	public List<OprIncreaseCrystal> increaseCrystals;

	public OprRoulette roulette;

	private static readonly string ResourcePath = "/api/operation_data";


	public static Opr Instance { get { return opr; } }

	public static bool IsReady { get { return isReady; } }


	public static void Load()
	{
		// Cleared before the request, so IsReady stays false until a reply arrives.
		isReady = false;
		Action<HTTP> onNext = (HTTP http) =>  {
			// A NotModified reply keeps the cached instance, but only if one already exists.
			if (http.response.StatusCode == HTTP.StatusCode.NotModified && opr != null) {
				isReady = true;
				return;
			}

			JsonStreamDeserializer.Deserialize<Opr>(
				http,
				(Opr model) => {
					opr = model;
					isReady = true;
				},
				false
			);
			// Also set right after Deserialize is started, whether or not its callback has run
			// yet.
			isReady = true;
		};

		Net.HTTP.Get(
			ResourcePath,
			null,
			onNext
		);
	}


	public static void Discounts(Action<Opr> Callback)
	{
		Net.HTTP.GetAndParse<Opr>(
			ResourcePath + "/discounts",
			null,
			(Opr oprData) => {
				// The first reply becomes the instance. Later replies replace only the three lists
				// and keep the existing roulette.
				if (opr == null) {
					opr = oprData;
				} else {
					opr.discounts        = oprData.discounts;
					opr.discountReceipts = oprData.discountReceipts;
					opr.increaseCrystals = oprData.increaseCrystals;
				}

				if (Callback != null) {
					Callback(opr);
				}
			}
		);
	}


	public bool IsRouletteActive()
	{
		return roulette != null && roulette.IsActive();
	}
}
