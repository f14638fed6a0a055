/*
 * Holds the current event data as a static instance loaded from /api/event_data. It has one field
 * per event type, and its flags are true only when that event exists and is active. The campaign
 * helpers scale money and rank points while a fever runs.
 */
using System;

public class Evt : BaseModel
{
	static Evt evt;
	static bool isReady = false;
	public EvtInvitation evtInvitation;
	public EvtKingOrderFever evtKingOrderFever;
	public EvtOrderFever evtOrderFever;
	public EvtNewComer evtNewComer;
	public EvtCostumePatternLineup evtCostumePatternLineup;
	public EvtBalloon evtBalloon;
	public EvtBusiness evtBusiness;
	public EvtCollaboration evtCollaboration;
	public EvtSlotMachine evtSlotMachine;
	public EvtLoginBonus evtLoginBonus;

	static readonly string ResourcePath = "/api/event_data";

	public static Evt Instance { get { return evt; } }
	public static bool IsReady { get { return isReady; } }
	public bool IsKingOrderFever { get { return this.evtKingOrderFever != null && this.evtKingOrderFever.IsFever; } }
	public bool IsOrderFever { get { return this.evtOrderFever != null && this.evtOrderFever.IsFever; } }
	public bool IsNewComer { get { return this.evtNewComer != null && this.evtNewComer.IsNewComer; } }
	public bool IsCostumeCampaign { get { return this.evtCostumePatternLineup != null && this.evtCostumePatternLineup.IsCampaign; } }
	public bool IsBalloonEvent { get { return this.evtBalloon != null && this.evtBalloon.IsActive; } }
	public bool IsCollaboration { get { return this.evtCollaboration != null && this.evtCollaboration.IsCollaboration; } }

	public int GetCampaignMoney(int money)
	{
		if (!IsOrderFever) return money;
		// Multiplies in decimal and rounds up: 105 at multiplier 1.5 gives 157.5, which is
		// returned as 158. A result above int.MaxValue throws on the cast.
		return (int)Math.Ceiling((decimal)money * (decimal)this.evtOrderFever.multiplier);
	}

	public int GetCampaignRankPoint(int rankPoint)
	{
		if (!IsKingOrderFever) return rankPoint;
		return (int)Math.Ceiling((decimal)rankPoint * (decimal)this.evtKingOrderFever.multiplier);
	}

	public static void Load()
	{
		// Callers wait on IsReady, which becomes true only inside the response callback.
		isReady = false;
		
		Net.HTTP.Get(ResourcePath, null,
			http => {
				// A 304 reply keeps the existing instance; if there is no instance yet, the body
				// is deserialized instead.
				if (http.response.StatusCode == ZaldeTia.HTTP.StatusCode.NotModified && evt != null) {
					isReady = true;
				}
				else
				{
					JsonStreamDeserializer.Deserialize(http, (Evt model) => {
						evt = model;
						isReady = true;
					});
				}
			},
			null,
			null,
			http => {
				// Gives the request a 30-second timeout.
				http.request.Timeout = TimeSpan.FromSeconds(30);
				return true;
			});
	}

	public EvtCostumePatternLineup EvtCostumePatternLineup
	{
		set { this.evtCostumePatternLineup = value; }
	}
}
