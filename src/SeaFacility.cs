/*
 * Adds a boat to exploration. Restore spawns a hidden boat that forwards taps to OnTap and sends
 * it back when not exploring, calling Back(false) once the game has loaded and Back(true) before
 * that. Completing slots waits for the boat to go idle, plays the arrival sound, sends it back,
 * waits again and only then completes. After a restore, exploration start waits for every avatar
 * to board before departure, unless there are no explorers or the first is returning.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class SeaFacility : ExplorationFacility
{
	public override void OnTap(bool isHome)
	{
		if (!isHome)
		{
			base.OnTap(false);
			return;
		}

		// While the boat is heading back, a home tap only shows a notice and plays an action.
		if (boat.CurrentState == Boat.State.Back)
		{
			SingletonBehaviour<FieldMessageNoticer>.Instance.NoticeMessage("ボートが移動中です", GetCenterPoint());
			PlayAction();
		}
		else
		{
			base.OnTap(isHome);
		}
	}

	public override void CompleteSlots()
	{
		if (boat.CurrentState == Boat.State.Idle)
		{
			base.CompleteSlots();
		}
		else
		{
			StartCoroutine(WaitForBoatArrival());
		}
	}

	protected override void ExplorationStarted()
	{
		base.ExplorationStarted();
		if (isResored)
		{
			StartCoroutine(WaitForAvatarArrival());
		}
	}

	/// <summary>
	/// Set at the end of Restore; until then ExplorationStarted does not wait for boarding.
	/// </summary>
	bool isResored = false;
	public override void Restore()
	{
		base.Restore();

		boat = SingletonBehaviour<IngameTerritory>.Instance.Instantiate<Boat>(boatPrefab);
		boat.OnTapped = OnTap;
		boat.gameObject.SetActive(false);

		if (!IsExploring)
		{
			if (IngameController.Instance.Loaded)
			{
				boat.Back(false);
			}
			else
			{
				boat.Back(true);
			}
		}

		isResored = true;
	}

	[SerializeField]
	Prefab boatPrefab;
	Boat boat;

	[SerializeField]
	string arrivedSe = string.Empty;
	[SerializeField]
	string departureSe = string.Empty;

	IEnumerator WaitForBoatArrival()
	{
		while (boat.CurrentState != Boat.State.Idle)
		{
			yield return null;
		}

		// An empty sound name means no sound is played.
		if (arrivedSe != string.Empty)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(arrivedSe);
		}

		boat.Back(false);

		while (boat.CurrentState != Boat.State.Idle)
		{
			yield return null;
		}

		OnBoatArrived();
	}

	void OnBoatArrived()
	{
		base.CompleteSlots();
	}

	IEnumerator WaitForAvatarArrival()
	{
		while (Avatars.Exists(a=>!a.EnteredBoat()))
		{
			yield return null;
		}

		// Departure is skipped if exploration ended or turned back while waiting.
		if (Model.explorers.Count == 0 || Model.explorers[0].IsReturn) yield break;
		OnAllAvatarArrived();
	}

	void OnAllAvatarArrived()
	{
		if (departureSe != string.Empty)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(departureSe);
		}
		boat.Departure();
	}
}
