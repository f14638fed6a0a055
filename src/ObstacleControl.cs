/*
 * Places the map's fixed obstacles from master data and, at home, manages weeds that grow over
 * time. Initialize instantiates every non-weed obstacle not yet removed, facing it per master data
 * and registering it with IngameTerritory. Weeds that already have a cell are placed at once; the
 * rest get a growth timer whose completion starts WeedPositionSet. That coroutine waits for Active
 * and for weedCreateFlg, takes one due unplaced weed, samples a plain tile, then creates the weed
 * and reports it through WeedModel.Grow. weedCreateFlg lets only one placement run proceed at a
 * time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObstacleControl : SingletonBehaviour<ObstacleControl>
{
	[SerializeField]
	private Prefab broadleafTreePrefab;

	[SerializeField]
	private Prefab coniferousTreePrefab;

	[SerializeField]
	private Prefab stonePrefab;

	[SerializeField]
	private Prefab weedPrefab;

	/// <summary>
	/// Read only by Initialize, so models added later through AddRemovedObstacleModel affect no
	/// obstacle already spawned.
	/// </summary>
	private List<RemovedObstacleModel> removedList;

	/// <summary>
	/// Filled only when IngameController.IsHome, so the weed members need the home field.
	/// </summary>
	private List<WeedModel> weedModels;

	private bool weedActive;

	private int loopErr;

	/// <summary>
	/// Gate between placement runs: cleared when a run starts, set again after CreateWeed sends a
	/// weed or when the run gives up.
	/// </summary>
	private bool weedCreateFlg = true;

	public bool Active
	{
		set
		{
			weedActive = value;
		}
	}

	public void Initialize(RemovedObstacleModel[] models, WeedModel[] weeds)
	{
		if (IngameController.IsHome)
		{
			weedModels = new List<WeedModel>(weeds);
		}
		removedList = new List<RemovedObstacleModel>(models);
		MstObstacle[] mstObstacle = Mst.Instance.mstObstacle;
		foreach (MstObstacle mstObs in mstObstacle)
		{
			if (mstObs.category == ObstacleCategory.Weed)
			{
				continue;
			}
			// The local function captures mstObs to test whether this obstacle's id is among the
			// removed ones.
			bool isExist(RemovedObstacleModel obstacle)
			{
				return obstacle.mstObstacleId == mstObs.id;
			}
			if (removedList.Exists(isExist))
			{
				continue;
			}
			GridUV uv = new GridUV(mstObs.posU, mstObs.posV);
			Vector3 position = TerritorySettings.transformToXY(uv);
			Prefab prefab = null;
			switch (mstObs.category)
			{
			case ObstacleCategory.BroadleafTree:
				prefab = broadleafTreePrefab;
				break;
			case ObstacleCategory.ConiferousTree:
				prefab = coniferousTreePrefab;
				break;
			case ObstacleCategory.Stone:
				prefab = stonePrefab;
				break;
			}
			// Categories other than the three trees and stone leave prefab null and only log an
			// error.
			if (prefab != null)
			{
				GameObject obstacleGameObject = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity) as GameObject;
				ObstacleObject obstacleObject = obstacleGameObject.GetComponent<ObstacleObject>();
				if (mstObs.direction == ObstacleDirection.Front)
				{
					obstacleObject.SetFront();
				}
				else
				{
					obstacleObject.SetBack();
				}
				obstacleObject.SetMstObstacle(mstObs);
				SingletonBehaviour<IngameTerritory>.Instance.Put(obstacleObject);
			}
			else
			{
				Debug.LogError("asset not found");
			}
		}
		if (IngameController.IsHome)
		{
			WeedsInitialize();
		}
	}

	public void AddRemovedObstacleModel(RemovedObstacleModel model)
	{
		removedList.Add(model);
	}

	private void WeedsInitialize()
	{
		foreach (WeedModel item in weedModels)
		{
			if (item.posU.HasValue && item.posV.HasValue)
			{
				// sendServer is false because these positions are already stored, so nothing is
				// sent again.
				CreateWeed(item, item.posU.Value, item.posV.Value, sendServer: false);
			}
			else
			{
				GrowthMonitor(item);
			}
		}
	}

	/// <summary>
	/// Counts from now to growAt and keeps the counter on the model so it can be stopped later.
	/// </summary>
	public void GrowthMonitor(WeedModel model)
	{
		RemainingCounter remainingCounter = new RemainingCounter();
		GameTime end = GameTime.Parse(model.growAt);
		remainingCounter.Initialize(GameTime.Now, end);
		remainingCounter.OnCompleted = OnGrowTimeComplet;
		model.counter = remainingCounter;
		RemainingTimeExecuter.StartTimer(remainingCounter);
	}

	public void StopTimerCount(RemainingCounter counter)
	{
		RemainingTimeExecuter.StopTimer(counter);
	}

	private void OnGrowTimeComplet()
	{
		// Started by name so StopCoroutine("WeedPositionSet") can refer to it; each finished timer
		// starts its own run, and the gate makes runs queue.
		StartCoroutine("WeedPositionSet");
	}

	private void CreateWeed(WeedModel weed, int posU, int posV, bool sendServer = true)
	{
		GridUV gridUV = new GridUV(posU, posV);
		Vector3 position = TerritorySettings.transformToXY(gridUV);
		TerritoryAttribute attribute = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute(gridUV.u, gridUV.v);
		// A non-plain tile is only logged; the weed is still created there.
		if (attribute.GetTileType() != TerritoryTileType.PLAIN)
		{
			Debug.Log("Territory Type Err");
		}
		GameObject weedGameObject = UnityEngine.Object.Instantiate(weedPrefab, position, Quaternion.identity) as GameObject;
		MstObstacle mstObstacle = Array.Find(Mst.Instance.mstObstacle, (MstObstacle obstacle) => obstacle.id == weed.mstObstacleId);
		WeedObject weedObject = weedGameObject.GetComponent<WeedObject>();
		weedObject.MyWeedModel = weed;
		weedObject.SetMstObstacle(mstObstacle);
		SingletonBehaviour<IngameTerritory>.Instance.Put(weedObject);
		// Only new placements record the cell on the model, send it and reopen the gate.
		if (sendServer)
		{
			weed.posU = gridUV.u;
			weed.posV = gridUV.v;
			WeedModel[] models = new WeedModel[1] { weed };
			WeedModel.Grow(models);
			weedCreateFlg = true;
		}
	}

	private IEnumerator WeedPositionSet()
	{
		while (!weedActive)
		{
			yield return null;
		}
		while (!weedCreateFlg)
		{
			yield return null;
		}
		weedCreateFlg = false;
		loopErr = 0;
		WeedModel weedmodel = null;
		while (weedmodel == null)
		{
			// Picks the first weed in list order whose grow time has passed and that has no cell
			// yet.
			weedmodel = weedModels.Find((WeedModel model) => GameTime.Now >= GameTime.Parse(model.growAt) && !model.posU.HasValue && !model.posV.HasValue);
			// Polls every 0.5 s, up to about 50 s in all. loopErr is a field and is reset at the
			// start of each run.
			if (loopErr >= 100)
			{
				Debug.LogWarning("weed model null err");
				weedCreateFlg = true;
				StopCoroutine("WeedPositionSet");
				yield break;
			}
			loopErr++;
			yield return new WaitForSeconds(0.5f);
		}
		GridUV startUV = new GridUV(0, 0);
		GridUV endUV = new GridUV(TerritorySettings.gridUCount, TerritorySettings.gridVCount);
		// Samples the whole grid for a plain tile; a negative u or v means none was found.
		GridUV uv = SingletonBehaviour<IngameTerritory>.Instance.SamplingUV(startUV, endUV, CheckAttributeType);
		if (uv.u >= 0 && uv.v >= 0)
		{
			CreateWeed(weedmodel, uv.u, uv.v);
			yield break;
		}
		// With no free tile, it stops this weed's timer, reopens the gate for other runs, and the
		// weed stays unplaced.
		StopCoroutine("WeedPositionSet");
		StopTimerCount(weedmodel.counter);
		weedCreateFlg = true;
		Debug.Log("weed model Not UV Positon");
	}

	private bool CheckAttributeType(TerritoryAttribute attr)
	{
		if (attr.GetTileType() == TerritoryTileType.PLAIN)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Swaps in the new model so later searches in WeedPositionSet see its values.
	/// </summary>
	public void RenewalWeedModels(WeedModel beforModel, WeedModel afterModel)
	{
		weedModels.Remove(beforModel);
		weedModels.Add(afterModel);
	}
}
