using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 未解放領地の管理
/// Ingame scene object. Every land of MstUntappedLand that is neither open from the start
/// (initial) nor opened by the user (TappedLandModel) gets an UntappedLandBlock on the field. A
/// land can be opened when it adjoins an open one and the rank allows it; opening it sends the
/// request, takes the required items (or crystals) and gives rank points.
/// </summary>
public class UntappedLandControl : SingletonBehaviour<UntappedLandControl>
{
	//======================================================================
	// Constant
	//======================================================================
	const string BlockAssetRootPath = "Prefabs/UntappedLand";

	//======================================================================
	// Field
	//======================================================================
	/// <summary>
	/// Territory grid point of the land grid's origin; the land grid counts from 1.
	/// </summary>
	[SerializeField]
	private GridUV baseGrid;

	private HashSet<int> openLandIds = new HashSet<int>();

	private bool tapOkFlg = true;

	//======================================================================
	// Property
	//======================================================================
	public GridUV BaseGrid
	{
		get { return baseGrid; }
	}

	/// <summary>
	/// False while a block plays its opening animation, so no other block can be tapped.
	/// </summary>
	public bool TapOkFlg
	{
		get { return tapOkFlg; }
		set { tapOkFlg = value; }
	}

	public int ExtensionRequiredRankLevel
	{
		get { return Mst.Instance.mstUntappedLandSetting.requiredRankLevel; }
	}

	//======================================================================
	// Initialize
	//======================================================================
	public void Initialize(TappedLandModel[] lands)
	{
		tapOkFlg = true;
		openLandIds.Clear();
		foreach (MstUntappedLand mst in Mst.Instance.mstUntappedLand)
		{
			if (mst.initial)
			{
				openLandIds.Add(mst.id);
			}
		}
		foreach (TappedLandModel land in lands)
		{
			openLandIds.Add(land.landId);
		}

		foreach (MstUntappedLand mst in Mst.Instance.mstUntappedLand)
		{
			if (!openLandIds.Contains(mst.id))
			{
				PutBlock(mst);
			}
		}
	}

	private void PutBlock(MstUntappedLand mst)
	{
		string assetPath = BlockAssetRootPath + "/" + mst.prefab;
		SingletonBehaviour<AssetManager>.Instance.Get<GameObject>(assetPath, (asset) => {
			// The scene may have been left before the asset arrived.
			if (this == null)
			{
				return;
			}
			if (asset == null)
			{
				Debug.LogError("asset not found : " + assetPath);
				return;
			}
			IngameTerritory territory = SingletonBehaviour<IngameTerritory>.Instance;
			UntappedLandBlock block = territory.Instantiate<UntappedLandBlock>(asset);
			block.transform.position = TerritorySettings.transformToXY(baseGrid + mst.startUv - GridUV.one);
			block.Initialize(mst);
			territory.Put(block);
		});
	}

	//======================================================================
	// Tap
	//======================================================================
	/// <summary>
	/// Whether the land can be opened: it adjoins a land that is already open.
	/// </summary>
	public bool IsTapped(MstUntappedLand mst)
	{
		return Array.Exists(mst.adjoinId, id => openLandIds.Contains(id));
	}

	/// <summary>
	/// Opens the land with the required items.
	/// </summary>
	public void Tapped(UntappedLandBlock block)
	{
		MstUntappedLand mst = block.MstUntappedLand;
		Vector3 popPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(block.transform);
		Open(block);
		TappedLandModel.Create(mst.id, () => {
			foreach (MstUntappedLandSetting.RequiredItem item in Mst.Instance.mstUntappedLandSetting.requiredItems)
			{
				SingletonBehaviour<GameController>.Instance.Items.UseItem(item.mstItemId, item.amount);
			}
			OnOpened(popPoint);
		});
	}

	/// <summary>
	/// Opens the land with crystals making up for the missing items; the items held are used up.
	/// </summary>
	public void TappedWithUseCrystal(UntappedLandBlock block, int needCrystal, Action<int, Vector3> applyMethod)
	{
		MstUntappedLand mst = block.MstUntappedLand;
		Vector3 popPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(block.transform);
		Open(block);
		TappedLandModel.CreateByCrystal(mst.id, () => {
			// Crystals are charged only once the server has opened the land.
			applyMethod(needCrystal, popPoint);
			ItemCollection items = SingletonBehaviour<GameController>.Instance.Items;
			foreach (MstUntappedLandSetting.RequiredItem item in Mst.Instance.mstUntappedLandSetting.requiredItems)
			{
				items.FindByMstID(item.mstItemId).DecreaseAmount(item.amount);
			}
			OnOpened(popPoint);
		});
	}

	/// <summary>
	/// The tiles are freed at once; the block plays its opening animation and then destroys
	/// itself.
	/// </summary>
	private void Open(UntappedLandBlock block)
	{
		openLandIds.Add(block.MstUntappedLand.id);
		SingletonBehaviour<IngameTerritory>.Instance.Remove(block);
	}

	private void OnOpened(Vector3 popPoint)
	{
		IngameController.Instance.IncreaseRankPoint(MstUntappedLandSetting.obtainRankPoint, popPoint, IconLauncher.IconType.Homing);
	}
}
