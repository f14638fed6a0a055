/*
 * Holds the live territory grid and places field objects into it. SingleAwake strips the edit-time
 * mesh and creates the TerritoryWork of tile attributes, so GetAttribute returns null before it
 * runs. Put registers a tile object: it clears the object's old links, moves it under a named
 * container child, builds a TileGroup for the tiles it covers and points each of those attributes
 * back at the group. Remove undoes this using the object's GridAttribute. SamplingUV picks a
 * random tile in a region that passes a predicate, skipping the weed exclusion rectangle.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>領地.</summary>
public class IngameTerritory : SingletonBehaviour<IngameTerritory>
{
	[SerializeField] private Prefab donationPrefab;
	[SerializeField] private GridUV donationUV;
	[SerializeField] private bool donationFront;
	[SerializeField] private bool donationLeft;

	[SerializeField] private Prefab roulettePrefab;
	[SerializeField] private GridUV rouletteUV;

	/// <summary>
	/// Start and size of a rectangle whose tiles SamplingUV never returns; ForEachTile clamps it to
	/// the grid.
	/// </summary>
	[SerializeField] private GridUV weedExclusionRangeStart;
	[SerializeField] private GridUV weedExclusionRangeSize;

	[SerializeField] private List<PrefabUV> extraFacilities;

	/// <summary>
	/// Null until SingleAwake; GetAttribute and every TileGroup built before then see no
	/// attributes.
	/// </summary>
	TerritoryWork territoryWork;

	[SerializeField] Transform junction;
	[SerializeField] Transform meetingPlace;
	[SerializeField] Transform territoryEntrance;
	[SerializeField] Transform seaBridge;
	[SerializeField] Transform schoolRoad;

	/// <summary>
	/// The marker's localPosition, not its world position, is fed to transformToGridPoint and
	/// rounded to the nearest tile, so the result is computed in the marker's parent space.
	/// </summary>
	public GridUV JunctionUV{
		get{ return TerritorySettings.transformToGridPoint(Junction);}
	}

	public Vector3 Junction{
		get{ return junction.localPosition;}
	}

	public GridUV MeetingPlaceUV{
		get{ return TerritorySettings.transformToGridPoint(MeetingPlace);}
	}

	public Vector3 MeetingPlace{
		get{ return meetingPlace.localPosition;}
	}

	public GridUV TerritoryEntranceUV{
		get{ return TerritorySettings.transformToGridPoint(TerritoryEntrance);}
	}

	public Vector3 TerritoryEntrance{
		get{ return territoryEntrance.localPosition;}
	}
		
	public GridUV SeaBridgeUV{
		get{ return TerritorySettings.transformToGridPoint(SeaBridge);}
	}

	public Vector3 SeaBridge{
		get{ return seaBridge.localPosition;}
	}

	public GridUV SchoolRoadUV{
		get{ return TerritorySettings.transformToGridPoint(SchoolRoad);}
	}

	public Vector3 SchoolRoad{
		get{ return schoolRoad.localPosition;}
	}

	public override void SingleAwake ()
	{
		// The mesh components go first so TerritoryWork is only created on an object already
		// stripped of edit data.
		DestroyEditMesh();
		territoryWork = new TerritoryWork();
	}

	/// <summary>UV指定された方眼テクスチャを破棄.</summary>
	public void DestroyEditMesh ()
	{
		// 方眼などの情報はIngame上には不要なため削除（Deleteでないと、DynamicLoadUpTerritoryでのモードがReloadModeだと、エディットモード用のデータが見えてしまう）.
		if (GetComponent<MeshFilter>() != null) {
			GetComponent<MeshFilter>().sharedMesh = null;
			// DestroyImmediate removes the component at once, so the next GetComponent check in
			// this method already sees it gone.
			Object.DestroyImmediate(GetComponent<MeshFilter>());
		}
		if (GetComponent<MeshRenderer>() != null) {
			GetComponent<MeshRenderer>().material = null;
			Object.DestroyImmediate(GetComponent<MeshRenderer>());
		}
	}

	public TerritoryAttribute GetAttribute (int u, int v)
	{
		if (territoryWork == null) {
			return null;
		}
		// TerritoryWork.Get returns null for any u or v outside 0..86.
		return territoryWork.Get(u, v);
	}

	public TerritoryAttribute GetAttribute (GridUV point)
	{
		return GetAttribute(point.u, point.v);
	}

	public void Put (TileObject tileObj)
	{
		// 念のために、ここで落としておく.
		Remove(tileObj);

		// Reparent picks the container from the object's type, so an UntappedLandBlock lands under
		// "UntappedLands" and a FacilityBase under "Facilities".
		Reparent(tileObj);

		// Untapped blocks use their own attribute slot, so one tile can hold an untapped block and
		// another tile object at the same time.
		if (tileObj is UntappedLandBlock) {
			var block = tileObj as UntappedLandBlock;
			var group = new TileGroup<UntappedLandBlock>(block);
			foreach (var attribute in group.Attributes) {
				attribute.UntappedBlockGroup = group;
			}
			// GridAttribute is the first covered attribute, or null when no covered tile lies
			// inside the grid; Remove reads the group back through it.
			tileObj.GridAttribute = group.Attributes.Count <= 0 ? null : group.Attributes[0];
		} else {
			var group = new TileGroup<TileObject>(tileObj);
			foreach (var attribute in group.Attributes) {
				attribute.ObjectGroup = group;
			}
			tileObj.GridAttribute = group.Attributes.Count <= 0 ? null : group.Attributes[0];
		}

		SingletonBehaviour<AvatarManager>.Instance.NoticeTileObjectPut(tileObj);
	}

	public void Remove (TileObject tileObj)
	{
		// Unparenting comes first, so even an object with no GridAttribute is detached.
		Unparent(tileObj);

		var atr = tileObj.GridAttribute;
		if (atr != null) {
			List<TerritoryAttribute> attributes;
			if (tileObj is UntappedLandBlock) {
				// The group is read from the first attribute's slot of the object's kind, and that
				// slot is then cleared on every attribute in the group.
				var group = atr.UntappedBlockGroup;
				attributes = group.Attributes;
				foreach (var attribute in attributes) {
					if (attribute == null) {
						continue;
					}
					attribute.UntappedBlockGroup = null;
				}
			} else {
				var group = atr.ObjectGroup;
				attributes = group.Attributes;
				foreach (var attribute in attributes) {
					if (attribute == null) {
						continue;
					}
					attribute.ObjectGroup = null;
				}
			}
		}

		// Cleared last so a later Remove of the same object only unparents it.
		tileObj.GridAttribute = null;
	}

	public void PutAvatar (AvatarControl avatar)
	{
		// Avatars are only moved under "Avatars"; no tile attribute is linked to them.
		Reparent(avatar);
	}

	public void PutDonation (UnbestowedModel[] unbestoweds)
	{
		Donation donation = Donation.Generate(unbestoweds, donationPrefab, donationUV, donationFront, donationLeft);
		Put(donation);
	}

	public void PutRoulette ()
	{
		Roulette roulette = Instantiate<Roulette> (roulettePrefab);
		// rouletteUV is converted to the tile centre in world XY; the roulette is parented by
		// Instantiate but not linked to any tile attribute here.
		roulette.transform.position = TerritorySettings.transformToXY(rouletteUV);
		roulette.Initialize();
	}

	public void PutExtraFacilities ()
	{
		// Each entry is instantiated and placed at its tile centre; none is passed to Put here.
		for (var cnt = 0; cnt < this.extraFacilities.Count; cnt++) {
			TileObject tileObj = this.Instantiate<TileObject>(this.extraFacilities [cnt].prefab);
			tileObj.transform.position = TerritorySettings.transformToXY (this.extraFacilities [cnt].uv);			
		}
	}

	/// <summary>
	/// Returns (-1,-1) when no tile qualifies. The predicate may receive null when SingleAwake has
	/// not run, since GetAttribute then returns null.
	/// </summary>
	public GridUV SamplingUV (GridUV start, GridUV size, System.Predicate<TerritoryAttribute> pred)
	{
		List<GridUV> candidates = new List<GridUV>();
		TerritorySettings.ForEachTile(start, size, uv=>{
			if (pred(GetAttribute(uv))) {
				candidates.Add(uv);
			}
		});

		if (candidates.Count <= 0) {
			return new GridUV(-1, -1);
		}

		// The exclusion tiles are rebuilt on every call.
		List<GridUV> exclusionList = new List<GridUV>();
		TerritorySettings.ForEachTile(weedExclusionRangeStart, weedExclusionRangeSize, bushUV=>{
			exclusionList.Add(bushUV);
		});

		GridUV pointUV = new GridUV(-1, -1);
		// (-1,-1) works as the "not found yet" sentinel because ForEachTile clamps every candidate
		// to 0 or more. The loop ends because each excluded draw removes that candidate: with 4
		// candidates of which 1 is excluded, the worst case is one removal and then a hit among
		// the other 3.
		while (pointUV == new GridUV(-1, -1)) {
			bool suitable = true;
			int randomIndex = Random.Range(0, candidates.Count);
			foreach (var exclusion in exclusionList) {
				if (exclusion == candidates[randomIndex]) {
					suitable = false;
					candidates.RemoveAt(randomIndex);
					if (candidates.Count <= 0) {
						return new GridUV(-1, -1);
					}
					break;
				}
			}
			if (suitable) {
				pointUV = candidates[randomIndex];
			}
		}
		return pointUV;

	}

	public T Instantiate<T> (GameObject source) where T : Component
	{
		// Creates the copy under this object; a FieldObject is then moved into its category
		// container.
		var obj = Util.InstantiateTo(gameObject, source);
		var fieldObj = obj.GetComponent<FieldObject>();
		if (fieldObj != null) {
			Reparent(fieldObj);
		}
		// Returns null when the new object has no component of type T.
		return obj.GetComponent<T>();
	}
	
	public T Instantiate<T> (Prefab prefab) where T : Component
	{
		return Instantiate<T>(prefab.gameObject);
	}
	
	public Balloon GetBalloon ()
	{
		// Takes the first Balloon that GetComponentsInChildren finds below this object, or null if
		// there is none.
		Balloon[] balloons = this.gameObject.GetComponentsInChildren<Balloon> ();
		return balloons.Length == 0 ? null : balloons [0];
	}

	public Train GetTrain ()
	{
		Train[] trains = this.gameObject.GetComponentsInChildren<Train> ();
		return trains.Length == 0 ? null : trains [0];
	}

	void Reparent (FieldObject fieldObj)
	{
		var parent = GetParent(fieldObj);
		fieldObj.transform.parent = parent.transform;
	}

	void Unparent (FieldObject fieldObj)
	{
		// A null parent puts the object at the scene root.
		fieldObj.transform.parent = null;
	}

	GameObject GetParent (FieldObject fieldObj)
	{
		GameObject parent = gameObject;
		// The checks run in this order, so a type matching more than one branch goes to the first;
		// any other type stays directly under this object.
		if (fieldObj is FacilityBase) {
			parent = GetParent("Facilities");
		} else if (fieldObj is ObstacleObject) {
			parent = GetParent("Obstacles");
		} else if (fieldObj is AvatarControl) {
			parent = GetParent("Avatars");
		}else if(fieldObj is UntappedLandBlock) {
			parent = GetParent("UntappedLands");
		}

		return parent;
	}

	GameObject GetParent (string name)
	{
		// Find looks only at direct children by name; a missing container is created on first use
		// and reused afterwards.
		Transform trans = transform.Find(name);
		if (trans == null) {
			GameObject parent = new GameObject (name);
			Util.Reparent (this.gameObject, parent);
			return parent;
		} else {
			return trans.gameObject;
		}
	}
}
