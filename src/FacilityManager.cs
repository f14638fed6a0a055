/*
 * Keeps the game's placed facilities in step across four places: the local component list,
 * IngameTerritory's grid, facilityCollection and GameController.Facilities. At startup
 * RestoreRoutine puts a size-matched FacilityShopMockup on the grid for each placed model. Each
 * mockup loads its real prefab in the background and then swaps itself out for it. New facilities
 * come from FacilityRequest, which picks either a construction placeholder or the rank-specific
 * asset. FacilityShopMockup is that placeholder, ProductPosition shows or picks product anchor
 * objects, and RankUpFacilityBase rebuilds itself through ChangeFacility when the user's rank
 * changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// FacilityManager
/// </summary>
public class FacilityManager : SingletonBehaviour<FacilityManager>
{
	/// <summary>
	/// Animator controller given to every decoration instance built by the three decoration
	/// generators below.
	/// </summary>
	[SerializeField] private RuntimeAnimatorController commonAnimations;
	/// <summary>
	/// Models the player owns, placed or not; AddFacility and DestroyFacility keep it in step with
	/// GameController.Facilities.
	/// </summary>
	public FacilityCollection facilityCollection = new FacilityCollection();
	/// <summary>
	/// Live facility components in the scene, searched by Find and FindAll; during restore it
	/// briefly holds mockups that are later swapped for the loaded facilities.
	/// </summary>
	private List<FacilityBase> facilities = new List<FacilityBase>();
	/// <summary>
	/// Replaced as a whole by each InitializeChoppers call.
	/// </summary>
	private List<ChopperModel> choppers = new List<ChopperModel>();
	/// <summary>
	/// False while RestoreRoutine is waiting for loads, true once every counted facility has
	/// arrived.
	/// </summary>
	public bool isRestored { get; private set; }

	/// <summary>
	/// Default construction placeholder; GetFacilityPrefab picks the four prefabs below instead for
	/// Workshop, Mine, Mountain and Sea.
	/// </summary>
	[SerializeField] private Prefab construction3x3;
	[SerializeField] private Prefab apparelBreak;
	[SerializeField] private Prefab constructionPit;
	[SerializeField] private Prefab constructionMountain;
	[SerializeField] private Prefab constructionSea;

	/// <summary>
	/// InstantiateMockup picks one of these by the exact footprint of the master data.
	/// </summary>
	[SerializeField] private Prefab shopMock1x1;
	[SerializeField] private Prefab shopMock1x2;
	[SerializeField] private Prefab shopMock1x3;
	[SerializeField] private Prefab shopMock2x1;
	[SerializeField] private Prefab shopMock2x2;
	[SerializeField] private Prefab shopMock2x3;
	[SerializeField] private Prefab shopMock3x1;
	[SerializeField] private Prefab shopMock3x2;
	[SerializeField] private Prefab shopMock3x3;
	[SerializeField] private Prefab shopMock4x4;

	/// <summary>
	/// Categories with a fixed grid position; models of these categories are placed there even when
	/// the player has not set them.
	/// </summary>
	[SerializeField] private List<CategorizedFacility> definedFacilities;

	[SerializeField] private UnityEngine.Material swingTreeMaterial;
	public Material SwingTreeMaterial { get { return swingTreeMaterial; } }
	[SerializeField] private UnityEngine.Material swingFarmMaterial;
	public Material SwingFarmMaterial { get { return swingFarmMaterial; } }
	[SerializeField] private UnityEngine.Material swingCherryTreeMaterial;
	public Material SwingCherryTreeMaterial { get { return swingCherryTreeMaterial; } }




	[SerializeField]
	private Prefab slotRequestQuePrefab;
	/// <summary>
	/// Created as a child of this object by Initialize.
	/// </summary>
	private SlotRequestQue slotRequestQue;
	public SlotRequestQue SlotRequestQue
	{
		get { return slotRequestQue; }
	}
	/// <summary>
	/// Initialize
	/// </summary>
	/// <param name="collection">Collection.</param>
	public Coroutine Initialize ( FacilityCollection collection )
	{
		// Clears the list and the plow-field group and rebuilds the slot queue before restoring.
		// The returned coroutine lets the caller wait until restore is done.
		facilities.Clear();

		PlowFieldFacility.ClearGroup();

		slotRequestQue = InitializeSlotRequestQue();

		return StartCoroutine( RestoreRoutine( collection ) );
	}


	/// <summary>
	/// Marks the trees that are being chopped as felled.
	/// </summary>
	/// <param name="models">Models.</param>
	public void InitializeChoppers( ChopperModel[] models )
	{

		// Every tree is a candidate; each chopper is matched to a tree by the tree model's id, and
		// models with a null id never match.
		var trees = FindAll<TreeFacility>( (f) => f is TreeFacility);
		choppers.Clear();
		choppers.AddRange( models );

		for( int i = 0; i < choppers.Count; i++ )
		{
			
			var found = trees.Find( (t) => t.Model.id == choppers[ i ].facilityId && t.Model.id != null );

			if( found != null )
			{
				// A chopper with no matching tree is skipped; a matched tree is deactivated and
				// shown as felled under the chopper's nickname.
				found.Model.activated = false;
				found.ChangeFelledTree( choppers[ i ].chopperNickname );
			}

		}


	}


	/// <summary>
	/// 施設を作成する（ロード時用もしくはショップでの設置前設置用）.
	/// </summary>
	/// <param name="mstFacility">Mst facility.</param>
	public FacilityModel AcquireModel( MstFacility mstFacility )
	{
		// Reuses an owned but unplaced model of this master id before making a new one. A new
		// model starts with activated from preactivated and is not added to facilityCollection
		// here.
		FacilityModel model = facilityCollection.FindUnset( mstFacility.id );

		//既にこの施設を１つでも所持している場合は、未解放な物を探し出す。
		if( model == null )
		{
			model = new FacilityModel();
			model.Mst = mstFacility;
			model.activated = mstFacility.preactivated;
		}

		return model;
	}


	/// <summary>
	/// 設置されている施設を置き換える.
	/// </summary>
	/// <param name="facility">Facility.</param>
	public void ChangeFacility(FacilityBase facility)
	{

		// 新建設物を配置
		InstantiateFacility(facility.Position, facility.Model, delegate (FacilityBase afterFacility) {

			// Loads the new prefab for the same model and position with create false. Restore
			// therefore runs only after SwitchFacility has moved state from the old rank-up
			// instance.
			if (facility is RankUpFacilityBase && afterFacility is RankUpFacilityBase) {
				
				RankUpFacilityBase before = facility as RankUpFacilityBase;
				RankUpFacilityBase after = afterFacility as RankUpFacilityBase;

				after.SwitchFacility(before);

			}

			// DestroyFacility removes the shared model from the collections, and AddFacility then
			// adds it back. The model stays registered while the scene component is replaced.
			afterFacility.Restore();

			Instantiate( SingletonBehaviour<SharedPrefab>.Instance.Find( "EffectBokan" ), facility.Position, Quaternion.identity );

			// 古い施設を削除
			DestroyFacility(facility);

			AddFacility(afterFacility);

		}, false, false, false);
	}

	/// <summary>
	/// 建築完了した施設から完了メッセージを表示
	/// </summary>
	public void CheckBuildEndedFacilities()
	{
		// ShowedBuildComplete is set after each message, so a finished construction is announced
		// only once across calls.
		List<ConstructionFacility> constructionFacility = this.FindAll<ConstructionFacility>( 
			(FacilityBase f) => f is ConstructionFacility
		);
		
		foreach( ConstructionFacility facility in constructionFacility )
		{
			if( facility.Model.IsBuildEnded && !facility.Model.ShowedBuildComplete )
			{
				string message = facility.GetCompletionMessage();
				SingletonBehaviour<SimpleMessageNoticer>.Instance.Add( message );
				facility.Model.ShowedBuildComplete = true;
			}
			
		}
	}

	/// <summary>
	/// Example: sizeU 3 and sizeV 2 give shopMock3x2. Footprints with no matching branch, such as
	/// 4x3, fall back to shopMock1x1. The chosen prefab's FacilityBase must be a
	/// FacilityShopMockup.
	/// </summary>
	private FacilityShopMockup InstantiateMockup(Vector3 position, FacilityModel model)
	{
		FacilityShopMockup facility = null;
		GameObject shopMock = null;
		
		int w = model.Mst.sizeU;
		int h = model.Mst.sizeV;
		
		// サイズがぴったりはまるモックを生成
		if( w == 4 && h == 4) shopMock = shopMock4x4;
		else if (w == 3 && h == 3) shopMock = shopMock3x3;
		else if (w == 3 && h == 2) shopMock = shopMock3x2;
		else if (w == 3 && h == 1) shopMock = shopMock3x1;
		else if (w == 2 && h == 3) shopMock = shopMock2x3;
		else if (w == 2 && h == 2) shopMock = shopMock2x2;
		else if (w == 2 && h == 1) shopMock = shopMock2x1;
		else if (w == 1 && h == 3) shopMock = shopMock1x3;
		else if (w == 1 && h == 2) shopMock = shopMock1x2;
		else shopMock = shopMock1x1;
		
		
		facility = GenerateFacility(shopMock, position) as FacilityShopMockup;
		facility.Model = model;
		facility.Position = position;

		return facility;
	}

	
	/// 同期的にモックアップを生成するだけ
	public FacilityBase CreateShopMockUp (Vector3 position, FacilityModel model)
	{
		// Returns at once with the placeholder; the real facility arrives later through LoadStart,
		// and IsLoaded tells when.
		var facility = InstantiateMockup(position, model);	
		facility.LoadStart();
		return facility;
	}



	/// バックグラウンドでの生成が必要な場合は、このメソッドを使う
	private IEnumerator FacilityRequest(Vector3 position, FacilityModel model, System.Action<FacilityBase> onSuccess, bool applyConstruction = false, bool create = true, bool hide = false)
	{
		// GetFacilityPrefab may call back at once (construction placeholder) or after an asset
		// load. The flag lets this loop handle both.
		GameObject prefab = null;
		bool complete = false;
		GetFacilityPrefab (model, applyConstruction, delegate (GameObject p) {
			complete = true;
			prefab = p;
		});

		while( !complete ) yield return null;
		
		// 呼び出し元が破棄されている場合は中断
		if ( prefab == null || onSuccess.Target.Equals(null) ) yield break;

		// Past the early exit, a prefab was found and the callback's owner has not been destroyed;
		// Unity's equality treats a destroyed object as null.
		FacilityBase facility = GenerateFacility(model, prefab, position);

		// Hidden instances stay inactive until the caller turns them on, as PutAndLoad does.
		if (hide) {
			facility.enabled = false;
			facility.collider2D.enabled = false;
			facility.gameObject.SetActive (false);
		}

		// Model and Position are assigned only after the instance reports standby.
		while (!facility.IsStandBy ()) {
			yield return null;
		}



		facility.Model = model;
		facility.Position = position;
		
		// With create false the caller must call Restore itself, as ChangeFacility does.
		if (create)
			facility.Restore();
		
		// The facility handed over is not yet in the list or the territory; the callback owns that
		// step.
		onSuccess( facility );
	}
	
	/// <summary>
	/// Starts the load and returns without waiting; results arrive only through onSuccess.
	/// </summary>
	public void InstantiateFacility(Vector3 position, FacilityModel model, System.Action<FacilityBase> onSuccess, bool applyConstruction = false, bool create = true, bool hide = false)
	{
		// 施設のアセットを読み込んで、生成する
		StartCoroutine (FacilityRequest (position, model, onSuccess, applyConstruction, create, hide));
	}

	/// <summary>

	/// Generates the facility.
	/// </summary>
	/// <returns>The facility.</returns>
	/// <param name="model">Model.</param>
	/// <param name="prefab">Prefab.</param>
	/// <param name="position">Position.</param>
	private FacilityBase GenerateFacility(FacilityModel model, GameObject prefab, Vector3 position)
	{
		// Decoration prefabs get their facility component added at runtime. Fence decorations are
		// checked before action decorations, and all other prefabs must already carry a
		// FacilityBase.
		FacilityBase facility;

		if (model.Mst.IsDecoration())
		{
			// decoration系は生成メソッドを変える
			if ( model.Mst.IsFenceDecoration() ) {
				//家アレンジ柵
				facility = GenerateFenceDecoFacility(prefab, position);
			} else if( model.Mst.IsActionDecoration() ) {
				//アミューズメント施設
				facility = GenerateAmusementDecoFacility(prefab, position);
			} else {
				//家アレンジ品
				facility = GenerateDecoFacility(prefab, position);
			}
			
		}
		else
		{

			facility = GenerateFacility(prefab, position);
		}

		return facility;
	}

	/// <summary>
	/// Returns the instance's FacilityBase component, or null when the prefab has none.
	/// </summary>
	private FacilityBase GenerateFacility(GameObject prefab, Vector3 position)
	{
		FacilityBase facility = null;
		
		GameObject instance = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		facility = instance.GetComponent<FacilityBase>();

		return facility;
	}

	/// <summary>
	/// Adds an Animator driven by commonAnimations and a DecorationFacility, and puts the instance
	/// on the "Facility" layer.
	/// </summary>
	private DecorationFacility GenerateDecoFacility(GameObject prefab, Vector3 position)
	{
		DecorationFacility facility = null;

		GameObject instance = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		Animator animator = instance.AddComponent<Animator>();
		animator.runtimeAnimatorController = commonAnimations;

		facility = instance.AddComponent<DecorationFacility>();
		facility.gameObject.layer = LayerMask.NameToLayer("Facility");

		return facility;
	}

	/// <summary>
	/// Same steps as GenerateDecoFacility, with a FenceDecarationFacility component.
	/// </summary>
	private FenceDecarationFacility GenerateFenceDecoFacility(GameObject prefab, Vector3 position)
	{
		FenceDecarationFacility facility = null;
		
		GameObject instance = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		Animator animator = instance.AddComponent<Animator>();
		animator.runtimeAnimatorController = commonAnimations;
		
		facility = instance.AddComponent<FenceDecarationFacility>();
		facility.gameObject.layer = LayerMask.NameToLayer("Facility");
		
		return facility;
	}

	/// <summary>
	/// Same steps as GenerateDecoFacility, with an AmusementDecoFacility component.
	/// </summary>
	private AmusementDecoFacility GenerateAmusementDecoFacility(GameObject prefab, Vector3 position)
	{
		AmusementDecoFacility facility = null;
		
		GameObject instance = (GameObject)Instantiate(prefab, position, Quaternion.identity);
		Animator animator = instance.AddComponent<Animator>();
		animator.runtimeAnimatorController = commonAnimations;
		
		facility = instance.AddComponent<AmusementDecoFacility>();
		facility.gameObject.layer = LayerMask.NameToLayer("Facility");
		
		return facility;
	}

	/// <summary>
	/// Church, School, TradeShip and trees never get a construction placeholder.
	/// </summary>
	private void GetFacilityPrefab(FacilityModel model, bool applyConstruction, System.Action<GameObject> onSuccess)
	{
		// 建設中用の施設かどうか
		bool ignoreCreate = model.Mst.category == FacilityCategory.Church || 
							model.Mst.category == FacilityCategory.School ||
							model.Mst.category == FacilityCategory.TradeShip ||
							model.Mst.IsTree();
		// Example: an inactive Mine with applyConstruction true gets constructionPit. The same
		// Mine once activated, or with applyConstruction false, loads its ranked asset.
		if (applyConstruction && !model.activated && !ignoreCreate)
		{
			GameObject construction3x3 = null;
			switch (model.Mst.category) {
			case FacilityCategory.Workshop:
				construction3x3 = apparelBreak;
				break;
			case FacilityCategory.Mine:
				construction3x3 = constructionPit;
				break;
			case FacilityCategory.Mountain:
				construction3x3 = constructionMountain;
				break;
			case FacilityCategory.Sea:
				construction3x3 = constructionSea;
				break;
			default:
				construction3x3 = this.construction3x3;
				break;
			}

			onSuccess( construction3x3 );
			
		}
		else
		{
			// The asset path depends on the user's current rank level, so the same model can load
			// a different prefab after a rank change.
			int rank = IngameController.Instance.User.RankLevel;
			string assetPath = model.Mst.RankedAssetPath(rank);

			AssetManager.Instance.Get<GameObject>( assetPath, ( asset ) => {
				//onSuccessを呼ぶ前に、isDestroyされている場合がある
				if( this == null || this.gameObject == null ) { return; }
				if( asset != null ) 
				{ 
					onSuccess( asset );
				}else{
					// On a missing asset onSuccess is called with null.
					Debug.LogError( "asset not found : " + assetPath );
					onSuccess( null );
				}
			} );
		}	
	}

	/// <summary>
	/// Loads the facility asset only to read its UtilityFacility slot prefab, then instantiates
	/// that slot. On any failure it logs and never calls onSuccess.
	/// </summary>
	public void InstantiateFacilitySlot(Vector3 position, MstFacility mstFacility, System.Action<FacilitySlot> onSuccess)
	{
		// 施設スロットの生成
		AssetManager.Instance.Get<GameObject>(mstFacility.assetPath, delegate (GameObject asset) {

			//onSuccessを呼ぶ前に、isDestroyされている場合がある
			if( this == null || this.gameObject == null ) { return; }

			if (asset == null) {
				Debug.LogError( "asset not found : " + mstFacility.assetPath );
				return;
			}
			FacilitySlot component = null;
			UtilityFacility uf =  asset.GetComponent<UtilityFacility>();
			if (uf != null) {
				Prefab slot = uf.GetSlotPrefab();
				if (slot != null) {
					GameObject instance = (GameObject)Instantiate(slot, position, Quaternion.identity);
					component = instance.GetComponent<FacilitySlot>();
				}
			}
			if (component == null) {
				Debug.LogError( "asset not found : " + mstFacility.name + " slot"  );
				return;
			}
			onSuccess(component);
		});
	}
	
	/// 
	/// Facilityデータの追加と削除.
	/// 
	public void AddFacility(FacilityBase facility)
	{
		// Registers in all four places; DestroyFacility undoes each of them.
		facilities.Add(facility);
		SingletonBehaviour<IngameTerritory>.Instance.Put(facility);

		AddFacilityModel(facility.Model);
		SingletonBehaviour<GameController>.Instance.Facilities.Add(facility.Model);
	}

	/// <summary>
	/// Registers only the model; no scene object is made.
	/// </summary>
	public void AddPresentDecoration(FacilityModel decoration)
	{
		SingletonBehaviour<FacilityManager>.Instance.AddFacilityModel(decoration);
		SingletonBehaviour<GameController>.Instance.Facilities.Add(decoration);
	}

	/// <summary>
	/// Facilityを配置。Modelはloadで持ってきた既存データを扱う.
	/// </summary>
	/// <param name="facility">Facility.</param>
	public void RebirthFacility(FacilityBase facility)
	{
		// Scene-side registration only, since the loaded model is already in facilityCollection.
		facilities.Add(facility);
		SingletonBehaviour<IngameTerritory>.Instance.Put(facility);
	}
	
	/// <summary>
	/// Scene-side removal only; the model stays owned. The facility's own Remove runs after it has
	/// left the list and the grid.
	/// </summary>
	public void RemoveFacility(FacilityBase facility)
	{
		facilities.Remove(facility);
		SingletonBehaviour<IngameTerritory>.Instance.Remove(facility);
		facility.Remove();
		
	}

	/// <summary>
	/// Full removal: scene, collection and GameController all drop the facility.
	/// </summary>
	public void DestroyFacility(FacilityBase facility)
	{
		RemoveFacility(facility);
		RemoveFacilityModel(facility.Model);
		SingletonBehaviour<GameController>.Instance.Facilities.Remove(facility.Model);
	}

	
	
	/// <summary>
	/// Facilityモデルの追加と削除
	/// ゲームデータから生成した施設データを追加
	/// </summary>
	/// <param name="model">Model.</param>
	private void AddFacilityModel(FacilityModel model)
	{
		facilityCollection.Add(model);
	}

	private void RemoveFacilityModel(FacilityModel model)
	{
		facilityCollection.Remove(model);
	}

	
	/// <summary>
	/// モックアップを配置して施設を読み込み、全て配置し終えるまで待つ
	/// </summary>
	/// <returns>The routine.</returns>
	/// <param name="collection">Collection.</param>
	private IEnumerator RestoreRoutine(FacilityCollection collection)
	{
		// shouldArrange counts the non-decoration arranged models plus the unset models in defined
		// categories. Example: 5 arranged, 2 of them decorations, and 1 unset defined church give
		// 3 + 1 = 4 loads to wait for.
		isRestored = false;
		
		int shouldArrange = collection.ArrangedFacilities.FindAll(m => !m.Mst.IsDecoration()).Count;
		shouldArrange += collection.FindAll( model => model.IsUnseted &&  definedFacilities.Exists( cf => cf.category == model.Mst.category ) ).Count;
		
		int arranged = 0;


		// Every model joins facilityCollection, whether or not it gets a mockup.
		foreach( FacilityModel model in collection )
		{
			//公共施設はDefinedから探し出す
			bool existPublic = definedFacilities.Exists( cf => cf.category == model.Mst.category );
			// A model is placed when it has a position or when its category has a defined spot.
			if( model.IsUnseted == false || existPublic ) {
				
				GridUV uv = new GridUV( model.U, model.V );
				
				// A defined spot overrides the stored U and V.
				if( existPublic ) {
					uv = definedFacilities.Find( cf => cf.category == model.Mst.category ).uv;
				}
				
				// The mockup takes up its grid cells right away, before the real asset loads.
				FacilityShopMockup mockup = InstantiateMockup( TerritorySettings.transformToXY( uv ), model );

                facilities.Add(mockup);
				SingletonBehaviour<IngameTerritory>.Instance.Put( mockup );

				
				// Swaps the mockup for the loaded facility in the list and the grid and destroys
				// the mockup object. Decorations are restored here and not counted; other
				// facilities only increase arranged.
				System.Action<FacilityShopMockup, FacilityBase> onLoaded = ( m, f ) => {
					facilities.Remove(m);				
					SingletonBehaviour<IngameTerritory>.Instance.Remove( m );				
					Destroy( m.gameObject );				
					facilities.Add(f);				
					SingletonBehaviour<IngameTerritory>.Instance.Put( f );
					
					
					if (f.MstData.IsDecoration())
					{
						//とりあえず、家アレンジ品はバックグラウンド無しでキャラと一緒のラインに配置
						f.Restore();
						
					}
					else
					{
						arranged++;
					}
					
				};
				
				
				mockup.onLoaded = onLoaded;
				// PutAndLoad asks for construction placeholders, so facilities that are not yet
				// activated come up as construction sites.
				mockup.PutAndLoad();
			}

			AddFacilityModel( model );
		}

		// isRestored stays false until arranged reaches the count worked out above.
		while( shouldArrange != arranged ) { yield return null; }

		// Runs after every counted facility is in the list, so finished constructions can be
		// found.
		CheckBuildEndedFacilities();
		isRestored = true;
	}


	/// <summary>
	/// Calls Restore on every facility currently in the list.
	/// </summary>
	public void RestoreBelongs()
	{
		foreach(FacilityBase facility in facilities )
		{
			facility.Restore();
			
		}

	}
	/// 
	/// Dataの検索.
	/// 
	public int CountOfFacility( int mstFacilityID ) {
		return facilityCollection.CountOfFacility( mstFacilityID );
	}
	
	public int CountOfUnsetFacility( int mstFacilityID ) {
		return facilityCollection.CountOfUnsetFacility( mstFacilityID );
	}
	
	public int CountOfFacilitySlot( int mstFacilityID ) {
		return facilityCollection.CountOfFacilitySlot( mstFacilityID );
	}
	
	/// <summary>
	/// Initializes the slot request que.
	/// </summary>
	private SlotRequestQue InitializeSlotRequestQue()
	{
		
		// The queue object is created as a child of this manager.
		GameObject instance = Util.InstantiateTo( gameObject, slotRequestQuePrefab );
		return instance.GetComponent<SlotRequestQue>();
	}

	/// <summary>
	///施設配列からDelegate合致でFacilityを探し出す
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="pred">Predicate.</param>
	public FacilityBase Find(Predicate<FacilityBase> pred)
	{

		// Returns the first match in the order facilities were added.
		return facilities.Find(pred);
	}

	public List<FacilityBase> FindAll(Predicate<FacilityBase> pred)
	{
		return facilities.FindAll(pred);
	}

	/// <summary>
	/// Facility基底クラスからの型指定ジェネリックメソッドにした検索
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="pred">Predicate.</param>
	/// <typeparam name="T">The 施設の型.</typeparam>
	public T Find<T>(Predicate<FacilityBase> pred) where T : FacilityBase
	{
		// The predicate sees the base component. The result is the T component on the same
		// GameObject, or null when nothing matches or that component is absent.
		FacilityBase find = Find(pred);
		return (find != null) ? find.gameObject.GetComponent<T>() : null;
	}

	/// <summary>
	/// Facility基底クラスからの型指定ジェネリックメソッドによる、全部欲しい場合
	/// </summary>
	/// <returns>The find.</returns>
	/// <param name="pred">Predicate.</param>
	/// <typeparam name="T">The 1st type parameter.</typeparam>
	public List<T> FindAll<T>(Predicate<FacilityBase> pred) where T : FacilityBase
	{
		// Matches without a T component are skipped, so the result can be shorter than the match
		// count.
		List<FacilityBase> found = FindAll(pred);
		List<T> factory = new List<T>();
		
		foreach( FacilityBase f in found ) {
			T result = f.gameObject.GetComponent<T>();
			if( result == null ) continue;
			
			factory.Add(result);
		}

		return factory;
	}




	/// 
	/// Modelの検索.
	/// 
	public List<FacilitySlotModel> FindSlotModelAll()
	{
		// Flattens the slot models of every owned facility, placed or not.
		List<FacilitySlotModel> found = new List<FacilitySlotModel>();
		
		foreach( FacilityModel f in facilityCollection )
		{
			foreach( FacilitySlotModel model in f.slots )
			{
				found.Add( model );
			}
			
		}
		return found;
	}

	public List<FacilitySlotModel> FindAllSlotModelByCategory( FacilityCategory category ) {
		
		List<FacilitySlotModel> found = new List<FacilitySlotModel>();
		// Selects owned models by master category before gathering their slots.
		List<FacilityModel> foundFacility = facilityCollection.FindAll( f => f.Mst.category == category );
		
		foreach( FacilityModel f in foundFacility ) {
			found.AddRange( f.slots );
		}
		
		return found;
	}


	public FacilityModel FindModelById( int facilityId )
	{
		// Models whose id is null never match.
		return facilityCollection.Find( m => m.id == facilityId && m.id != null );
	}

	public FacilityModel FindModelByMstFacilityId( int mstFacilityId )
	{
		// Returns the first owned model of this master id.
		return facilityCollection.Find( m => m.mstFacilityId == mstFacilityId );
	}


	public MyHouseFacility MyHouseFacility
	{
		// Each of these accessors returns the first placed facility of its type, or null when none
		// is placed.
		get { return Find<MyHouseFacility>( f => f is MyHouseFacility ); }
	}


	public NurseryFacility Nursery
	{
		get { return Find<NurseryFacility>( f => f is NurseryFacility ); }
	}


	public SchoolFacility School
	{
		get { return Find<SchoolFacility>( f => f is SchoolFacility ); }
	}

	public OrderBoardFacility OrderBoard
	{
		get { return Find<OrderBoardFacility>( f => f is OrderBoardFacility ); }
	}

	public ShoppingCartFacility ShoppingCart
	{
		get { return Find<ShoppingCartFacility>( f => f is ShoppingCartFacility ); }
	}
}



/// <summary>
/// ショップから、モックアップ的な配置をするための施設。
/// 通常の施設への切り替え機構を持つ
/// </summary>
public class FacilityShopMockup : FacilityBase
{
	/// <summary>
	/// Called by PutAndLoad with this mockup and the loaded facility; RestoreRoutine uses it to
	/// swap them.
	/// </summary>
	public System.Action<FacilityShopMockup, FacilityBase> onLoaded;

	public bool IsLoaded{ get; private set; }
	/// <summary>
	/// Loading indicator shown until the real facility has arrived.
	/// </summary>
	public GameObject loadingMock;

	/// <summary>
	/// Holds the loaded real facility; Position, Direction, move and remove calls are passed on to
	/// it.
	/// </summary>
	private FacilityBase mockup;

	/// <summary>
	/// Empty override so the base Start logic does not run on the placeholder.
	/// </summary>
	public override void Start() { }
	/// <summary>
	/// LoadStart 設置前のプレビュー用に施設を読み込む
	/// </summary>
	public void LoadStart()
	{
		// Preview loading. The real facility is not restored and stays disabled with its collider
		// off, while this object takes the real collider's outline for hit testing. Both colliders
		// must be PolygonCollider2D.
		IsLoaded = false;

		SingletonBehaviour<FacilityManager>.Instance.InstantiateFacility( transform.position, Model, ( facility ) => {

			DisplayLoading( false );

			mockup = facility;
			mockup.enabled = false;
			SwitchCollider( (PolygonCollider2D)mockup.collider2D );
			mockup.collider2D.enabled = false;

			// Position and Direction are copied again because the placeholder may have moved while
			// the asset loaded.
			mockup.MoveStart();
			mockup.Position = Position;
			mockup.Direction = Direction;

			IsLoaded = true;
			
		}, false, false, false );
	}
	/// <summary>
	/// PutAndLoad 設置して、読み込みを行う
	/// </summary>
	public void PutAndLoad()
	{
		// The mockup's own collider is switched off. Loading uses construction placeholders, no
		// Restore and a hidden instance, which is turned on again below.
		IsLoaded = false;
		
		collider2D.enabled = false;

		SingletonBehaviour<FacilityManager>.Instance.InstantiateFacility( transform.position, Model, ( facility ) => {

			DisplayLoading( false );

			mockup = facility;		
			// Undoes the hiding requested from FacilityRequest.
			mockup.gameObject.SetActive(true);

			mockup.enabled = true;
			mockup.collider2D.enabled = true;
			
			mockup.Position = Position;
			mockup.Direction = Direction;

			IsLoaded = true;

			if( onLoaded != null)
				onLoaded( this, mockup );

		}, true, false, true );
	}

	/// <summary>
	/// Copies only the polygon points onto this object's collider.
	/// </summary>
	private void SwitchCollider(PolygonCollider2D col)
	{
		PolygonCollider2D myCollider = (PolygonCollider2D)collider2D;
		myCollider.points = col.points;
	}
	
	/// <summary>
	/// Setting Position also moves the loaded facility once it exists.
	/// </summary>
	public override Vector3 Position
	{
		get
		{
			return base.Position;
		}
		set
		{
			base.Position = value;		
			if( mockup != null ) mockup.Position = value;
		}
	}
	
	/// <summary>
	/// Setting Direction also turns the loaded facility once it exists.
	/// </summary>
	public override FacilityModel.Direction Direction
	{
		get
		{ 
			return base.Direction;
		}
		set
		{
			base.Direction = value;
			if( mockup != null ) mockup.Direction = value;
		}
	}
	
	
	/// <summary>
	/// After loading, the put animation is played by the loaded facility instead of the
	/// placeholder.
	/// </summary>
	public override void UpdatePutAnimation()
	{
		if( mockup != null ) {
			mockup.UpdatePutAnimation();
			DisplayLoading( false );
		}else{
			base.UpdatePutAnimation();
		}
		
	}
	
	/// <summary>
	/// The loading indicator is shown only while no real facility has loaded.
	/// </summary>
	public override void MoveStart()
	{
		base.MoveStart();
		
		
		if( mockup != null ) {
			DisplayLoading( false );
		}else{
			DisplayLoading( true );
		}
	}
	
	/// <summary>
	/// Ends the loaded facility's move too.
	/// </summary>
	public override void MoveEnd()
	{
		base.MoveEnd();
		
		
		if( mockup != null ) {
			mockup.MoveEnd();
			DisplayLoading( false );
		}
		
	}
	
	/// <summary>
	/// Removes the loaded facility before removing itself.
	/// </summary>
	public override void Remove()
	{
		if( mockup != null ) {
			mockup.Remove();
		}
		
		base.Remove();
	}

	/// <summary>
	/// Resets the animation status to None, then turns this object's animator and the loading
	/// object on or off together.
	/// </summary>
	public void DisplayLoading(bool active)
	{
		animeController.ChangeStatus( FacilityAnimeController.AnimeStatus.None );
		this.animator.enabled = active;
		loadingMock.SetActive( active );
	}

}

/// <summary>
/// Product anchor objects, shown with a facing flip, and a picker for an anchor to place a product
/// on.
/// </summary>
public class ProductPosition : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> productPosList = new List<GameObject>();

	public void ShowProduction(bool isFront)
	{
		foreach (GameObject obj in productPosList)
		{
			obj.SetActive(true);
			Vector3 scale = obj.transform.localScale;
			// Facing is set by the sign of the x scale: with scale.x 1.5, back-facing gives -1.5
			// and front-facing gives 1.5.
			scale.x = !isFront ? -Mathf.Abs(scale.x) : Mathf.Abs(scale.x);
			obj.transform.localScale = scale;
		}
	}

	public void HideProduction()
	{
		foreach (GameObject obj in productPosList)
		{
			obj.SetActive(false);
		}
	}

	/// <summary>
	/// Prefers the first anchor with no children. If every anchor is occupied it picks one at
	/// random, and it returns null when the list is empty.
	/// </summary>
	public GameObject GetEmptyProductionPoint()
	{
		// 何も置かれていない.
		foreach (GameObject obj in productPosList)
		{
			if (obj.transform.childCount == 0)
			{
				return obj;
			}
		}

		// ランダムで返す.
		if (productPosList.Count > 0)
		{
			// The integer Random.Range excludes its upper bound, so the index runs from 0 to Count
			// - 1.
			return productPosList[UnityEngine.Random.Range(0, productPosList.Count)];
		}

		return null;
	}
}

/// <summary>
/// A level-up goes through ShowLevelUpEffect and ChangeRank to ChangeFacility. That reloads the
/// asset for the current rank and hands the old instance to the new one's SwitchFacility.
/// </summary>
public class RankUpFacilityBase : FacilityBase {
	
	#region virtual 
	protected virtual void ChangeRank( int userRank ) 
	{
		SingletonBehaviour<FacilityManager>.Instance.ChangeFacility( this );
	}
	
	/// <summary>
	/// Does nothing by default; subclasses override it to carry state over from the replaced
	/// instance.
	/// </summary>
	public virtual void SwitchFacility( RankUpFacilityBase before ) {}

	public virtual void ShowLevelUpEffect(int userRank)
	{
		ChangeRank( userRank );
	}
	
	#endregion
	
}
