/*
 * Builds a decoration facility from its DecoFacilityProperty component on Awake by copying sprite,
 * object and walkable-tile lists into the base. It also adds an entrance and directed path
 * components only when the property defines them. Unset takes the decoration back, playing a
 * removal effect and sending one homing icon.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 装飾施設.
/// </summary>
public class DecorationFacility : FacilityBase
{
	protected const int amount = 1;
	
	/// <summary>
	/// プロパティコンポーネントの内容を施設に反映する.
	/// </summary>
	public override void Awake()
	{
		// ショップマスタの内容コンポーネントに変換.
		DecoFacilityProperty prop = GetComponent<DecoFacilityProperty>();
		
		// These lists are filled before base.Awake runs at the end of this method.
		bgSprites.AddRange(prop.bgSprites);
		shallowObjects.AddRange(prop.shallowObjects);
		deepObjects.AddRange(prop.deepObjects);
		middleObjects.AddRange(prop.middleObjects);
		foreach (var u in prop.warkableUV)
			walkableLocalTile.Add(new GridUV(u.u, u.v));

		SetSwingTree(prop.swingType);

		// An AreaEntrance is added only when local tiles exist, so decorations without them keep
		// the facility-origin entrance.
		if(prop.localTile.Length > 0)
		{
			AreaEntrance entrance = gameObject.AddComponent<AreaEntrance>();
			GridUV[] uv = new GridUV[prop.localTile.Length];
			for(int i = 0; i < uv.Length; ++i)
			{
				var t = prop.localTile[i];
				uv[i] = new GridUV(t.u, t.v);
			}
			entrance.LocalTiles = uv;
		}

		if(prop.vertexProperty.Length > 0)
		{
			PathWithDirection pwd = gameObject.AddComponent<PathWithDirection>();
			pwd.Vertexes = prop.vertexProperty;
		}

		// Base initialisation runs last, after the copied lists and added components are in place.
		base.Awake();
	}
	
	// 設置を解除する.
	public virtual void Unset()
	{
		// 設置解除をモデルに反映.
		Model.Unset();
		
		// 施設の一覧から削除.
		SingletonBehaviour<FacilityManager>.Instance.RemoveFacility(this);

		// 消える演出
		Instantiate(SingletonBehaviour<SharedPrefab>.Instance.Find("DecoPutBack"), this.transform.position, Quaternion.identity);

		// 飛んでいくアイコン表示.
		MstShop shop = MstShop.FindByFacilityID(Model.mstFacilityId);
		Vector3 popPoint = SingletonBehaviour<IconLauncher>.Instance.WorldToUIPoint(this.transform);
		// The homing icon uses the shop image for this facility and an amount of 1.
		SingletonBehaviour<IconLauncher>.Instance.CreateHomingDecorationIcon(popPoint, shop.imagePath, amount);
	}

	/// <summary>
	/// スイングするツリータイプを設定する
	/// </summary>
	private void SetSwingTree(DecoFacilityProperty.SwingType swingType)
	{
		// Returns early for None, when there is no SwingTree component, when it has no object
		// list, or when the type has no matching material.
		if(swingType == DecoFacilityProperty.SwingType.None)
			return;

		SwingTree tree = gameObject.GetComponent<SwingTree>();
		if(tree == null)
			return;

		GameObject[] objects = tree.Objects;
		if(objects == null)
			return;

		Material material = null;
		switch(swingType)
		{
		case DecoFacilityProperty.SwingType.Tree:
			material = SingletonBehaviour<FacilityManager>.Instance.SwingTreeMaterial;
			break;
		case DecoFacilityProperty.SwingType.Farm:
			material = SingletonBehaviour<FacilityManager>.Instance.SwingFarmMaterial;
			break;
		case DecoFacilityProperty.SwingType.CherryTree:
			material = SingletonBehaviour<FacilityManager>.Instance.SwingCherryTreeMaterial;
			break;
		default:
			// 不正な値
			return;
		}

		foreach(var obj in objects)
		{
			// Objects without a renderer are skipped; the others all get the same shared swing
			// material.
			Renderer r = obj.renderer;
			if(r == null)
				continue;
			r.material = material;
		}
	}
}
