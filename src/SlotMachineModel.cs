/*
 * Client state for the player's slot machine in the current event. The properties decide whether a
 * charge is allowed today, whether charging is still needed before the event ends, and whether the
 * charges are enough for a free play. Play, FreePlay and Charge post the event id and then update
 * chargeCount, lastChargedAt and the remaining prize list locally. UpdatePrize drops prizes the
 * player already owns.
 */
using System.Collections.Generic;
using System;
using Net;
using UnityEngine;

public class SlotMachineModel
{
	const string ResourcePath = "/api/slot_machine";

	public int id;
	public int evtSlotMachineId;
	public int chargeCount;
	public GameTime? lastChargedAt;
	public List<int> remainPrizeIds;

	public struct PlayResult
	{
		public int evtSlotMachinePrizeId;
	}

	/// <summary>
	/// One charge per calendar day: allowed if never charged or if today's date is later than the
	/// last charge date.
	/// </summary>
	public bool CanCharge
	{
		get
		{
			return lastChargedAt == null || GameTime.Now.Date > lastChargedAt.Value.Date;
		}
	}

	/// <summary>
	/// True when the charges still missing are no more than the days left, counting today; e.g.
	/// chargeMax 5, chargeCount 2 and the event ending two days from today give 3 &lt;= 3, so true.
	/// </summary>
	public bool ShouldCharge
	{
		get
		{
			if (!ExistsPrize)
			{
				return false;
			}
			return this.EvtSlotMachine.chargeMax - chargeCount <= (this.EvtSlotMachine.endAt.Date - GameTime.Now.Date).Days + 1;
		}
	}

	/// <summary>
	/// Free play unlocks once the charges reach the maximum; a successful FreePlay resets
	/// chargeCount to 0.
	/// </summary>
	public bool CanFreePlay
	{
		get
		{
			return chargeCount >= Evt.Instance.evtSlotMachine.chargeMax;
		}
	}

	public bool ExistsPrize
	{
		get
		{
			return remainPrizeIds.Count > 0;
		}
	}

	/// <summary>
	/// Ids are collected first and removed afterwards, because removing from remainPrizeIds inside
	/// its own foreach would throw.
	/// </summary>
	public void UpdatePrize(ItemCollection items)
	{
		List<ItemModel> workshopItems = items.WorkshopItems();
		EvtSlotMachine evtSlotMachine = this.EvtSlotMachine;

		var removeTargetIds = new List<int>();
		foreach(var prizeId in remainPrizeIds)
		{
			var prize = evtSlotMachine.FindPrize(prizeId);
			if (workshopItems.Exists(item => item.mstItemId == prize.mstCostumePatternId && item.amount > 0))
			{
				removeTargetIds.Add(prizeId);
			}
		}

		foreach(var removeTargetId in removeTargetIds)
		{
			remainPrizeIds.Remove(removeTargetId);
		}
	}

	/// <summary>
	/// Null unless the current event's slot machine has this model's id.
	/// </summary>
	public EvtSlotMachine EvtSlotMachine
	{
		get
		{
			var evtSlotMachine = Evt.Instance.evtSlotMachine;
			if (evtSlotMachine != null && evtSlotMachine.id == evtSlotMachineId)
			{
				return evtSlotMachine;
			}
			return null;
		}
	}

	public static void Index(Action<SlotMachineModel> onSuccess)
	{
		Action<SlotMachineModel> newonSuccess = (model) => 
		{
			onSuccess(model);
		};
		Net.HTTP.GetAndParse<SlotMachineModel>(
			ResourcePath,
			null,
			newonSuccess
		);
	}

    /// <summary>
    /// The won prize is removed locally before the caller's callback runs, so ExistsPrize is
    /// already up to date there.
    /// </summary>
    public void Play(Action<PlayResult> onSuccess, Action<string> onConflict)
	{
		Net.HTTP.PostAndParse<PlayResult>(
			"/api/slot_machine/play",
			EvtIdParam(),
			result => 
			{
				RemoveResultPrize(result);
				onSuccess(result);
			},
			message => 
			{
				onConflict(message);
			}
		);
	}

	public void FreePlay(Action<PlayResult> onSuccess, Action<string> onConflict)
	{
		Net.HTTP.PostAndParse<PlayResult>(
			"/api/slot_machine/free_play",
			EvtIdParam(),
			result =>
			{
				chargeCount = 0;
				RemoveResultPrize(result);
				onSuccess(result);
			},
			message =>
			{
				onConflict(message);
			}
		);
	}

	/// <summary>
	/// lastChargedAt takes the time the request was sent, not the time the response arrived.
	/// </summary>
	public void Charge(Action onSuccess, Action<string> onConflict)
	{
		GameTime sendTime = GameTime.Now;
		Net.HTTP.Patch(
			"/api/slot_machine/charge",
			EvtIdParam(),
			http =>
			{
				chargeCount++;
				lastChargedAt = sendTime;
				onSuccess();
			},
			message =>
			{
				onConflict(message);
			}
		);
	}

	void RemoveResultPrize(PlayResult result)
	{
		remainPrizeIds.Remove(result.evtSlotMachinePrizeId);
	}

	WWWForm EvtIdParam()
	{
		WWWForm param = new WWWForm();
		param.AddField("evt_slot_machine_id", evtSlotMachineId);
		return param;
	}
}
