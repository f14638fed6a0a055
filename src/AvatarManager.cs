/*
 * Keeps the family's avatar models sorted into working, non-working and unborn collections, and
 * manages the in-scene AvatarControl objects that show them. InitializeRoutine clears both sides,
 * sorts every model through CreateAvatar, waits for all atlases to be ready and only then sets
 * IsReady. Life events (marriage, retirement, inheritance, adoption) change the collections and
 * controls first and then show a cut-in window whose close handler goes through AfterCutin. A
 * control that was working when its avatar leaves is turned into a butler under the same id
 * instead of being destroyed. Movement helpers spawn controls on demand, and a control that walks
 * home is destroyed on arrival.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class AvatarManager : SingletonBehaviour<AvatarManager> {
	/// <summary>
	/// Used as seconds by WaitForSeconds, so EnjoyDecoRoutine tries to send one avatar to a
	/// decoration every 180 seconds.
	/// </summary>
	private const int enjoyDecoInterval = 180;
	[SerializeField] private Prefab defaultAvatar;
	[SerializeField] private Prefab defaultChildAvatar;
	[SerializeField] private Prefab defaultBabyAvatar;
	[SerializeField] private Prefab defaultNGUIAvatar;
	[SerializeField] private Prefab defaultNGUIChildAvatar;
	[SerializeField] private Prefab defaultNGUIBabyAvatar;
	[SerializeField] private Vector2 waitPointForHead;
	[SerializeField] private Vector2 waitPointForGuest;
	[SerializeField] private AvatarAnimationDB aadb;
	/// <summary>
	/// Passed to every AvatarNamePlate so the name shows 80 units above the avatar's GameObject.
	/// </summary>
	private readonly Vector3 namePlateOffset = new Vector3(0f, 80f);
	
	private AtlasCacheController atlasCache;
	/// <summary>
	/// A model sits in at most one of these three: CreateAvatar removes its id from all three
	/// before adding it again.
	/// </summary>
	private AvatarCollection workCollection = new AvatarCollection();
	private AvatarCollection unworkCollection = new AvatarCollection();
	private AvatarCollection unbornCollection = new AvatarCollection(); //先に生成しておいて描画しないだけ
	/// <summary>
	/// Family avatars' controls; FindControlByID searches only this list, so butlers and visitors
	/// are never found by it.
	/// </summary>
	private List<AvatarControl> controllers = new List<AvatarControl> ();
	/// <summary>
	/// Controls re-initialized as butlers by Handoff keep the leaving avatar's id;
	/// FindControlByHandoffID searches here.
	/// </summary>
	private List<AvatarControl> butlerControllers = new List<AvatarControl>();
	/// <summary>
	/// Guests and visiting neighbor or shopping avatars, kept apart so they never match a family id
	/// lookup.
	/// </summary>
	private List<AvatarControl> otherControllers = new List<AvatarControl>();
	/// <summary>
	/// Invoked by OnArrivedToMyHouse after a control that walked home has been destroyed.
	/// </summary>
	public System.Action onBackToHome;
	/// <summary>
	/// Compared with Unity's overloaded null check, so once the window object is destroyed a new
	/// one can be opened.
	/// </summary>
	private AvatarSelectWindow avatarSelectWindow;

	public AvatarManager() {
	}

	/// <summary>
	/// Stops by name, which only affects a coroutine started by name, as Initialize does.
	/// </summary>
	public void StopEnjoyDecoRoutine() {
		StopCoroutine ("EnjoyDecoRoutine");
	}

	/// <summary>
	/// Picks uniformly from workers that are available and not already enjoying; with restore set,
	/// the family head is also excluded. Returns null when nobody qualifies.
	/// </summary>
	public AvatarModel SelectEnjoyDecoAvatar(bool restore) {
		List<AvatarModel> avatars = Workers.FindAll(a => !a.IsEnjoying && a.IsAvailable);
		if(restore)
			avatars.RemoveAll(a => a.IsHead);
		if(avatars.Count <= 0)
			return null;
		int rnd = new System.Random ().Next (avatars.Count);
		return avatars[rnd];
	}

	/// <summary>
	/// Runs forever until stopped; each pass waits first, so the first attempt comes 180 seconds
	/// after Initialize. A pass with no avatar or no facility does nothing and waits again.
	/// </summary>
	IEnumerator EnjoyDecoRoutine() {
		while(true) {
			yield return new WaitForSeconds(enjoyDecoInterval);
			AvatarModel avatar = SelectEnjoyDecoAvatar (false);
			if(avatar != null) {
				DecorationFacility deco = SelectDecoFacility ();
				if(deco != null) {
					GoToDecoFacility (avatar, deco);
				}
			}
		}
	}

	private DecorationFacility SelectDecoFacility() {
		// Candidates must be action decorations that are placed and report IsPlayable through the
		// AmusementDecoFacility cast.
		List<FacilityBase> l = SingletonBehaviour<FacilityManager>.Instance.FindAll (f =>
		                                                                            f.MstData.IsActionDecoration() && !f.Model.IsUnseted && (f as AmusementDecoFacility).IsPlayable);
		if(l.Count <= 0)
			return null;
		int rnd = new System.Random ().Next (l.Count);
		return l [rnd] as DecorationFacility;
	}

	private void GoToDecoFacility(AvatarModel avatar, DecorationFacility deco) {
		if(avatar == null || deco == null)
			return;
		// Hands the avatar to the facility; the false argument is passed through unchanged.
		deco.LinkAvatar (avatar, false);
		Debug.Log("deco_deco_deco_deco_deco");
	}

	/// <summary>
	/// Working must be read before Handoff, because Handoff moves the control out of controllers
	/// and CheckWorking would then find nothing. A working avatar's control becomes a butler and
	/// the model is dropped from both lists; otherwise everything is destroyed.
	/// </summary>
	public void MarryInto(AvatarModel toAvatar, System.Action onFinish) {
		bool working = CheckWorking (toAvatar);
		CutinAvatarWindow wnd = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow> ("CutinMarry");
		wnd.Initialize (CutinType.Marry, toAvatar);
		// Runs when the cut-in closes, after the changes below have been made.
		wnd.onWindowClose = () => AfterCutin (working, onFinish);
		if (working) {
			Handoff (toAvatar);
			workCollection.Remove (toAvatar);
			SingletonBehaviour<GameController>.Instance.Avatars.Remove (toAvatar);
		} else
			DestroyAvatar (toAvatar);
	}

	/// <summary>
	/// Creates and links the spouse only when no working model has its id yet, then looks it up
	/// again so the flags below are set on the instance stored in workCollection.
	/// </summary>
	public void Marriage(AvatarModel avatar, AvatarModel spouse, System.Action onFinish) {
		if(!workCollection.Exists(m => m.id == spouse.id))
			CreateSpouse (avatar, spouse);
		spouse = workCollection.Find (m => m.id == spouse.id);
		spouse.ShowedBorn = true;
		spouse.UpdateSkillRecord ();
		CutinAvatarWindow wnd = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow> ("CutinMarriage");
		wnd.Initialize (CutinType.Marriage, avatar, spouse);
		wnd.onWindowClose = () => AfterCutin (false, onFinish);
	}

	/// <summary>
	/// The family head is never removed here: for a head the control is still handed off if
	/// working, but the model stays in both collections and the close handler skips AfterCutin.
	/// </summary>
	public void Retire(AvatarModel avatar, bool force, System.Action<bool> onFinish) {
		bool working = CheckWorking (avatar);
		CutinRetireWindow wnd = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinRetireWindow> ("CutinRetire");
		wnd.ReceiveSettings (force, avatar);
		wnd.onWindowClose = () => {
			if(!avatar.IsHead) {
                // For a non-head, onFinish gets the working flag only after AfterCutin, so it
                // comes after the butler message when one is shown.
                AfterCutin(working, new System.Action(() =>
                {
                    onFinish(working);
                }));
			} else
				onFinish(working);};
		if (working) {
			Handoff (avatar);
			if (!avatar.IsHead) {
				workCollection.Remove (avatar);
				SingletonBehaviour<GameController>.Instance.Avatars.Remove (avatar);
			}
		} else if (!avatar.IsHead)
			DestroyAvatar (avatar);
	}

	/// <summary>
	/// The caller says whether the old head was working; its model is then either just dropped from
	/// the lists or fully destroyed with its control.
	/// </summary>
	public void Inherit(AvatarModel currentHead, AvatarModel newHead, bool working, System.Action onFinish) {
		CutinAvatarWindow wnd = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow> ("CutinInheritance");
		wnd.Initialize (CutinType.Inheritance, newHead);
		wnd.onWindowClose = () => AfterCutin (working, onFinish);
		
		// These flags are set, and the old head removed, before GenerateFamilyHead reads
		// FamilyHead.
		newHead.IsHead = true;
		newHead.marriageActivity = false;
		
		if (working) {
			workCollection.Remove (currentHead);
			SingletonBehaviour<GameController>.Instance.Avatars.Remove (currentHead);
		} else
			DestroyAvatar(currentHead);
		
		// A new control is spawned only when the new head has none yet; GenerateOwnAvatar would
		// otherwise return the existing one.
		if (!Controllers.Exists (c => c.Id == newHead.id))
			GenerateFamilyHead ();
	}

	/// <summary>
	/// The cut-in waits for PackedCallback, so it only opens once the child's atlas has been
	/// packed.
	/// </summary>
	public void AdoptedChild(AvatarModel adoptedChild, System.Action onFinish) {
		AvatarAtlas atlas = CreateAvatar (adoptedChild);
		atlas.PackedCallback = () => {
			CutinAvatarWindow wnd = SingletonBehaviour<UIManager>.Instance.PresentUI<CutinAvatarWindow>("CutinAdoptedChild");
			wnd.Initialize (CutinType.AdoptedChild, adoptedChild);
			wnd.onWindowClose = () => {
				if(onFinish != null) onFinish();
			};
		};
	}

	/// <summary>
	/// With working set, onFinish runs when the butler message disappears; otherwise at once. The
	/// avatar label is refreshed in both cases.
	/// </summary>
	private void AfterCutin(bool working, System.Action onFinish) {
		if(working) {
			ShowButlerHandoff(onFinish);
		} else
			onFinish();
		IngameController.Instance.IngameUIRoot.UpdateAvatarLabel ();
	}

	/// <summary>
	/// Working means the avatar has a control and is either at a facility that is not a school or
	/// decoration, or has no facility and is taking over as butler. With no control the answer is
	/// false.
	/// </summary>
	private bool CheckWorking(AvatarModel model) {
		AvatarControl avatar = FindControlByID (model.id.Value);
		if (avatar == null)
			return false;
		if (avatar.Facility == null) {
			return avatar.IsTakingOverButler;
		} else if (avatar.Facility is SchoolFacility)
			return false;
		else if (avatar.Facility is AmusementDecoFacility)
			return false;
		return true;
	}

	/// <summary>
	/// onDisappeared may be null; it is passed straight to the popup.
	/// </summary>
	private void ShowButlerHandoff(System.Action onDisappeared = null) {
		ButlerMessagePopup.Generate (Localization.Get ("ButlerMessagePopup.Handoff"), onDisappeared);
	}

	/// <summary>
	/// Deletes the model's record, then reuses its GameObject: the control is re-initialized with
	/// the dummy butler model carrying the old id and moved from controllers to butlerControllers.
	/// </summary>
	private void Handoff(AvatarModel model) {
		if (model == null)
			return;
		model.DestroyRecord ();
		AvatarControl avatar = FindControlByID (model.id.Value);
		if (avatar != null) {
			controllers.Remove(avatar);
			AvatarModel mdl = AvatarModel.Dummy.Butler;
			AvatarAtlas atlas = atlasCache.GetAvatarAtlas (mdl);
			mdl.id = model.id;
			avatar.Initialize(mdl, atlas);
			butlerControllers.Add(avatar);
		}
	}

	/// <summary>
	/// Adds the spouse through CreateAvatar, links both models by id and clears marriage activity
	/// on both. The spouse's work count and three facility slots are reset.
	/// </summary>
	private AvatarAtlas CreateSpouse(AvatarModel myModel, AvatarModel spouse) {
		AvatarAtlas atlas = CreateAvatar (spouse);
		myModel.spouseId = spouse.id;
		myModel.marriageActivity = false;
		spouse.spouseId = myModel.id;
		spouse.marriageActivity = false;
		spouse.work.count = 0;
		spouse.work.firstMstFacilityId = null;
		spouse.work.secondMstFacilityId = null;
		spouse.work.thirdMstFacilityId = null;
		return atlas;
	}

	/// <summary>
	/// Full removal: record, both model lists and, when one exists, the control through
	/// RemoveAvatar.
	/// </summary>
	private void DestroyAvatar(AvatarModel model) {
		if (model == null)
			return;
		model.DestroyRecord ();
		workCollection.Remove (model);
		SingletonBehaviour<GameController>.Instance.Avatars.Remove (model);
		AvatarControl avatar = FindControlByID (model.id.Value);
		if (avatar != null) {
			RemoveAvatar (avatar);
		}
	}
	
	/// <summary>
	/// forceAdult picks the adult UI prefab and asks the atlas cache for an adult atlas.
	/// </summary>
	public NGUIAvatarControl AcquireNGUIAvatar(AvatarModel avatar, GameObject targetParent, int depth = 0, bool flip = false, bool forceAdult = false) {
		Prefab prefab = forceAdult? defaultNGUIAvatar : GetUIPrefab (avatar);
		GameObject go = Util.InstantiateTo (targetParent, prefab);

		AvatarAtlas atlas = atlasCache.GetAvatarAtlas(avatar, forceAdult);
		NGUIAvatarControl control = go.GetComponent<NGUIAvatarControl> ();
		control.Initialize (avatar, atlas);
		Vector3 scale = control.transform.localScale;
		// Abs makes the result the same however the prefab's sign was set: an x scale of -2 gives
		// 2 without flip and -2 with it.
		scale.x = flip? -System.Math.Abs(scale.x) : System.Math.Abs(scale.x);
		control.transform.localScale = scale;

		return control;
	}

	/// <summary>
	/// The control is parented under this manager's GameObject but added to no list; callers decide
	/// where it is registered.
	/// </summary>
	public AvatarControl GenerateControl(AvatarModel model) {
		Prefab prefab = GetPrefab (model);
		GameObject go = Util.InstantiateTo (gameObject, prefab);
		
		AvatarAtlas atlas = atlasCache.GetAvatarAtlas(model);
		AvatarControl control = go.GetComponent<AvatarControl> ();
		control.Initialize (model, atlas);
		return control;
	}

	/// <summary>
	/// Idempotent by id: an existing control in controllers is returned. New ones go to
	/// butlerControllers or controllers by IsButler and are placed on the territory.
	/// </summary>
	private AvatarControl GenerateOwnAvatar (AvatarModel model) {
		AvatarControl control = FindControlByID (model.id.Value);
		if (control != null)
			return control;
		control = GenerateControl (model);
		if (model.IsButler)
			butlerControllers.Add (control);
		else
			controllers.Add (control);
		SingletonBehaviour<IngameTerritory>.Instance.PutAvatar(control);
		return control;
	}

	/// <summary>
	/// Same result as GenerateOwnAvatar, which already checks for an existing control.
	/// </summary>
	private AvatarControl GetOrGenerateOwnAvatar (AvatarModel model) {
		AvatarControl control = FindControlByID (model.id.Value);
		if (control == null) {
			control = GenerateOwnAvatar (model);
		}
		return control;
	}

	/// <summary>
	/// Adult comes first, then baby; anything else is treated as a child.
	/// </summary>
	private Prefab GetPrefab(AvatarModel model) {
		if (model.IsAdult)
			return defaultAvatar;
		if (model.IsBaby)
			return defaultBabyAvatar;
		else
			return defaultChildAvatar;
	}
	
	private Prefab GetUIPrefab(AvatarModel model) {
		if (model.IsAdult)
			return defaultNGUIAvatar;
		if (model.IsBaby)
			return defaultNGUIBabyAvatar;
		else
			return defaultNGUIChildAvatar;
	}

	/// <summary>
	/// The walk from the house to the head's wait point starts only when the control reports ready.
	/// </summary>
	public AvatarControl GenerateFamilyHead() {
		AvatarControl control = GenerateOwnAvatar (SingletonBehaviour<AvatarManager>.Instance.FamilyHead);
		control.gameObject.name = "FamilyHead";
		control.onReady = () => control.StartFromMyHouse(waitPointForHead, 0f);
		return control;
	}

	/// <summary>
	/// Guests go into otherControllers and walk in from the entrance straight away; the name plate
	/// shows the current user's nickname.
	/// </summary>
	public AvatarControl GenerateGuest(AvatarModel model) {
		AvatarControl control = GenerateControl (model);
		control.gameObject.name = "Guest";
		otherControllers.Add (control);
		SingletonBehaviour<IngameTerritory>.Instance.PutAvatar (control);
		control.StartFromTerritoryEntrance (waitPointForGuest);
		AvatarNamePlate plate = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarNamePlate> ("AvatarNamePlate");
		plate.Initialize (control.gameObject, namePlateOffset, SingletonBehaviour<GameController>.Instance.User.Nickname);
		return control;
	}

	/// <summary>
	/// Same setup as a guest but with the neighbor's nickname and no walk started here; the circle
	/// collider is destroyed on the new object.
	/// </summary>
	public AvatarControl GenerateVisitedNeighborAvatar(NeighborVisitHistoryModel history) {
		AvatarModel model = history.avatar;
		AvatarControl control = GenerateControl (model);
		control.gameObject.name = "VisitedNeighborAvatar";
		otherControllers.Add (control);
		SingletonBehaviour<IngameTerritory>.Instance.PutAvatar (control);
		GameObject go = control.gameObject;
		Destroy (go.GetComponent<CircleCollider2D> ());
		AvatarNamePlate plate = SingletonBehaviour<UIManager>.Instance.GenerateUI<AvatarNamePlate> ("AvatarNamePlate");
		plate.Initialize (control.gameObject, namePlateOffset, history.user.Nickname);
		return control;
	}

	/// <summary>
	/// Like the neighbor visitor but with no name plate.
	/// </summary>
	public AvatarControl GenerateVisitedShoppingAvatar(ShoppingCartNeighborModel shopper) {
		AvatarModel model = shopper.avatar;
		AvatarControl control = GenerateControl (model);
		control.gameObject.name = "VisitedShoppingAvatar";
		otherControllers.Add (control);
		SingletonBehaviour<IngameTerritory>.Instance.PutAvatar (control);
		GameObject go = control.gameObject;
		Destroy (go.GetComponent<CircleCollider2D> ());
		return control;
	}

	public Vector2 WaitPointForHead {
		get { return waitPointForHead; }
	}

	/// <summary>
	/// False while InitializeRoutine runs; set true only after every atlas is ready and the home
	/// checks are done.
	/// </summary>
	public bool IsReady {
		get;
		private set;
	}

	public AvatarCollection Workers {
		get { return workCollection; }
	}
	
	public AvatarCollection Unworkers {
		get { return unworkCollection; }
	}

	public AvatarCollection Unborns {
		get { return unbornCollection; }
	}

	/// <summary>
	/// Builds a new collection each call, so changes to the result do not touch the manager; unborn
	/// models are not included.
	/// </summary>
	public AvatarCollection Collection {
		get {
			AvatarCollection list = new AvatarCollection (workCollection);
			list.AddRange (unworkCollection);
			return list;
		}
	}
	
	/// <summary>
	/// True once working avatars reach the house capacity: capacity 5 with 5 workers gives true,
	/// with 4 gives false.
	/// </summary>
	public bool IsCapacityOver {
		get {
			return ThresholdAdopted <= Workers.Count;
		}
	}

	/// <summary>
	/// Uses LINQ Max, which throws InvalidOperationException when there are no workers.
	/// </summary>
	public int MaxFamilyWorkload {
		get {
			return Workers.Select (a => a.MaxWorkload ()).Max ();
		}
	}
	
	public List<AvatarControl> Controllers {
		get {
			return controllers;
		}
	}
	
	public int ButlerCount {
		get {
			return butlerControllers.Count;
		}
	}
	
	/// <summary>
	/// Candidates are working non-head avatars that can begin work, taken by the first non-empty
	/// tier: the head's children, then the spouse, then siblings, then Local-origin avatars, else
	/// all candidates.
	/// </summary>
	public List<AvatarModel> InheritableAvatarModels {
		get {
			AvatarModel head = FamilyHead;
			List<AvatarModel> list = workCollection.FindAll (m => m.id != head.id && m.CanBeginWork);
			List<AvatarModel> children = list.FindAll (m => m.IsChildOf (head));
			if (children.Count > 0)
				return children;
			children = list.FindAll (m => m.IsSpouseOf (head));
			if (children.Count > 0)
				return children;
			children = list.FindAll (m => m.IsBrothersOf (head));
			if (children.Count > 0)
				return children;
			children = list.FindAll (m => m.origin == AvatarModel.Origin.Local);
			if (children.Count > 0)
				return children;
			return list;
		}
    }

    public bool IsPossibleMarriage {
        get {
            List<AvatarModel> list = workCollection.FindAll(m => m.CanMarry);
            return list.Count > 0;
        }
    }

    /// <summary>
    /// Workers that have a received proposal marked hesitant addressed to them.
    /// </summary>
    public List<AvatarModel> MayLeaveAvatarModels {
        get {
            List<AvatarModel> avatars = new List<AvatarModel>(Workers);
            List<ProposalModel> proposals = SingletonBehaviour<GameController>.Instance.Proposals.Received;
            avatars.RemoveAll(m => !proposals.Exists(p => p.Hesitant && p.toAvatarId == m.id));
            return avatars;
        }
    }
	
	public AvatarModel FamilyHead {
	    get { return workCollection.FamilyHead; }
	}

	public int DNAManipulateAvatarId {
		get;
		set;
	}
	public int ChangeClothesAvatarId {
		get;
		set;
	}
	
	public int ThresholdAdopted {
		get { return SingletonBehaviour<FacilityManager>.Instance.facilityCollection.MyHouse.Capacity; }
	}
	
	/// <summary>
	/// Ignores models without an id, since the control lookup needs id.Value. The model is
	/// re-sorted first, and an existing control is re-initialized with the fresh atlas.
	/// </summary>
	public void RebuildAvatar(AvatarModel newModel) {
		if (newModel == null)
			return;
		if (newModel.id == null)
			return;
		
		AvatarAtlas atlas = CreateAvatar (newModel);
		AvatarControl control = FindControlByID (newModel.id.Value);
		if (control != null)
			control.Initialize (newModel, atlas);
	}
	
	/// <summary>
	/// Removing by id first means a re-created model replaces its old entry rather than duplicating
	/// it. InitializeRoutine passes initialize true so the model is not added to GameController's
	/// list again.
	/// </summary>
	public AvatarAtlas CreateAvatar(AvatarModel model, bool initialize = false) {
		workCollection.RemoveAll (m => m.id == model.id);
		unworkCollection.RemoveAll (m => m.id == model.id);
		unbornCollection.RemoveAll (m => m.id == model.id);
		if (!model.IsBorn)
			unbornCollection.Add (model);
		else if(model.CanBeginWork)
			workCollection.Add (model);
		else
			unworkCollection.Add (model);
		if (!initialize)
			SingletonBehaviour<GameController>.Instance.Avatars.Add (model);
		
		AvatarAtlas atlas = atlasCache.GetAvatarAtlas (model);
		return atlas;
	}
	
	public AvatarAtlas GetAtlas (AvatarModel model, AtlasCache.CacheLevel level) {
		return atlasCache.GetAvatarAtlas (model, level);
	}
	
	public Coroutine AtlasLocalCacheClear() {
		return atlasCache.ClearAllLocalCache();
	}
	
	/// <summary>
	/// Clears all three control lists; the models stay in their collections.
	/// </summary>
	public void DestroyAllControl () {
		DestroyControls(controllers);
		DestroyControls(butlerControllers);
		DestroyControls(otherControllers);
	}
	
	private void DestroyControls(List<AvatarControl> controls) {
		// Iterates over a copy because RemoveAvatar removes each control from the list being
		// walked.
		AvatarControl[] ctrls = controls.ToArray();
		foreach (AvatarControl avatar in ctrls) {
			RemoveAvatar(avatar);
		}
		controls.Clear();
	}
	
	/// <summary>
	/// Ignores null. A school also gets its own Remove before the general unlink, and the control
	/// is taken out of every list before its GameObject is destroyed.
	/// </summary>
	public void RemoveAvatar (AvatarControl control)
	{
		if (control == null)
			return;
		
		if (control.Facility != null) {
			if (control.Facility is SchoolFacility) {
				SchoolFacility schooly = control.Facility as SchoolFacility;
				schooly.Remove (control);
			}
			control.Facility.UnlinkAvatar (control);
		}
		
		butlerControllers.Remove (control);
		controllers.Remove (control);
		otherControllers.Remove (control);
		Destroy(control.gameObject);
	}

	/// <summary>
	/// Places the avatar directly without walking, spawning a control if needed.
	/// </summary>
	public AvatarControl PutToTarget(AvatarModel model, FacilityBase facility) {
		AvatarControl control = GetOrGenerateOwnAvatar (model);
		control.PutToTarget (facility);
		return control;
	}

	public AvatarControl PutToTarget (AvatarModel model, Vector3 targetPos) {
		AvatarControl control = GetOrGenerateOwnAvatar (model);
		control.PutToTarget (targetPos);
		return control;
	}

	/// <summary>
	/// No control: spawn one and start from the house when ready. A control still entering a
	/// facility waits in a coroutine; clearing onArrivedToHome keeps OnArrivedToMyHouse from
	/// destroying it. Otherwise it moves directly.
	/// </summary>
	public AvatarControl GoToTarget(AvatarModel model, FacilityBase facility, float delaySeconds) {
		AvatarControl control = FindControlByID (model.id.Value);
		if(control == null) {
			control = GetOrGenerateOwnAvatar(model);
			control.onReady = () => control.StartFromMyHouse(facility, delaySeconds);
		} else {
			if(control.IsActionGroup(ActionGroup.EnterFacility)) {
				control.onArrivedToHome = null;
				StartCoroutine(GotoTargetRoutine(control, facility));
			} else
				control.MoveToTarget(facility);
		}
		return control;
	}

	/// <summary>
	/// Same branches as the facility overload, with a position as the target.
	/// </summary>
	public AvatarControl GoToTarget(AvatarModel model, Vector2 targetPos, float delaySeconds) {
		AvatarControl control = FindControlByID (model.id.Value);
		if(control == null) {
			control = GetOrGenerateOwnAvatar(model);
			control.onReady = () => control.StartFromMyHouse(targetPos, delaySeconds);
		} else {
			if(control.IsActionGroup(ActionGroup.EnterFacility)) {
				control.onArrivedToHome = null;
				StartCoroutine(GotoTargetRoutine(control, targetPos));
			} else
				control.MoveToTarget(targetPos);
		}
		return control;
	}

	/// <summary>
	/// Polls each frame until the enter-facility action ends, then starts from the house with no
	/// delay.
	/// </summary>
	private IEnumerator GotoTargetRoutine(AvatarControl control, FacilityBase facility) {
		while(control.IsActionGroup(ActionGroup.EnterFacility))
			yield return null;
		control.StartFromMyHouse(facility, 0f);
	}

	private IEnumerator GotoTargetRoutine(AvatarControl control, Vector2 targetPos) {
		while(control.IsActionGroup(ActionGroup.EnterFacility))
			yield return null;
		control.StartFromMyHouse(targetPos, 0f);
	}

	/// <summary>
	/// The GameObject is activated first. A control still entering, or not yet out of the house,
	/// waits in a coroutine; a construction site is passed on as null there.
	/// </summary>
	public void ReturnToMyHouse(AvatarControl control, FacilityBase fromFacility, float delaySeconds) {
		control.gameObject.SetActive (true);
		
		if(control.IsActionGroup(ActionGroup.EnterFacility) || !control.IsAppearedFromMyHouse()) {
			FacilityBase facility = fromFacility is ConstructionFacility? null : fromFacility;
			StartCoroutine(ReturnToMyHouseRoutine(control, facility));
		} else {
			ReturnHelper(control, fromFacility, delaySeconds);
		}
	}

	/// <summary>
	/// Waits for both conditions in order, then returns with no delay.
	/// </summary>
	private IEnumerator ReturnToMyHouseRoutine(AvatarControl control, FacilityBase fromFacility) {
		while(control.IsActionGroup(ActionGroup.EnterFacility))
			yield return null;
		while(!control.IsAppearedFromMyHouse())
			yield return null;
		ReturnHelper(control, fromFacility, 0f);
	}

	/// <summary>
	/// The head, when on the home territory, goes to the head's wait point and stays. Any other
	/// control walks home and is destroyed on arrival.
	/// </summary>
	private void ReturnHelper(AvatarControl control, FacilityBase fromFacility, float delaySeconds) {
		if (IngameController.IsHome && control.ModelData.IsHead)
			control.ReturnToHeadPoint (waitPointForHead, fromFacility, delaySeconds);
		else {
			control.ReturnToMyHouse (fromFacility, delaySeconds);
			control.onArrivedToHome = OnArrivedToMyHouse;
		}
	}
	
	/// <summary>
	/// Goes through the singleton rather than this, which is the same object when only one manager
	/// exists.
	/// </summary>
	private void OnArrivedToMyHouse(AvatarControl control) {
		SingletonBehaviour<AvatarManager>.Instance.RemoveAvatar (control);
		if(onBackToHome != null)
			onBackToHome();
	}

	/// <summary>
	/// The wife starts toward the meeting place at once and the husband toward the junction after 2
	/// seconds. Both are unlinked from any decoration facility and lose their facility.
	/// </summary>
	public void GoPraingBaby(AvatarCouple couple, AvatarModel baby) {
		Vector3 husbandPos = SingletonBehaviour<IngameTerritory>.Instance.Junction;
		Vector3 wifePos = SingletonBehaviour<IngameTerritory>.Instance.MeetingPlace;
		
		AvatarControl wifeControl = GoToTarget(couple.wife, (Vector2)wifePos, 0f);
		AvatarControl husbandControl = GoToTarget(couple.husband, (Vector2)husbandPos, 2f);
		
		if (husbandControl.Facility is AmusementDecoFacility) {
			husbandControl.Facility.UnlinkAvatar (husbandControl);
		}
		
		husbandControl.Facility = null;

		if (wifeControl.Facility is AmusementDecoFacility) {
			wifeControl.Facility.UnlinkAvatar (wifeControl);
		}

		wifeControl.Facility = null;
			
		GameObject go = new GameObject("CoupleManagement");
		CoupleManagementObject cmo = go.AddComponent<CoupleManagementObject>();
		cmo.Initialize(wifeControl, husbandControl);
		// The baby is added only when the couple object is destroyed.
		cmo.onDestroy = () => AddUnnaturalBaby(baby);
		
		couple.husband.AssignFacility();
		couple.wife.AssignFacility();
		
		// The baby leaves the unborn list now; AddUnnaturalBaby puts it back through CreateAvatar
		// later.
		unbornCollection.RemoveAll(a => a.id == baby.id);
	}

	/// <summary>
	/// A birthday one second after now, set before CreateAvatar sorts the model into a collection.
	/// </summary>
	private void AddUnnaturalBaby(AvatarModel baby) {
		baby.birthday = GameTime.Now.AddSeconds(1);
		CreateAvatar (baby);
	}

	/// <summary>
	/// Pushes out each family avatar standing on a tile of the placed object, unless that tile is
	/// walkable for its facility or belongs to the avatar's own facility.
	/// </summary>
	public void NoticeTileObjectPut(TileObject tileObj) {
		if (tileObj == null)
			return;
		foreach (AvatarControl control in controllers) {
			GridUV u = TerritorySettings.transformToGridPoint (control.Position);
			TerritoryAttribute attr = SingletonBehaviour<IngameTerritory>.Instance.GetAttribute (u);
			if (attr.TileObj != tileObj)
				continue;
			
			if (attr.Facility != null && attr.Facility.IsWalkable (u))
				continue;
			
			if (control.Facility != null && control.Facility == attr.Facility)
				continue;
			
			control.PushOutFromTileObject (tileObj);
		}
	}
	
	/// <summary>
	/// Does nothing while a window is already open; onDecide passes only the first chosen avatar.
	/// </summary>
	public void SelectAvatarForOtherTerritory (System.Action<AvatarModel> onSelected) {
		List<AvatarModel> models = GetAbleToGoOutAvatarModels ();
		
		if (avatarSelectWindow == null) {
			string title = Localization.Get ("AvatarSelectWindow.Title.GoOtherTerritory");
	        avatarSelectWindow = SingletonBehaviour<UIManager>.Instance.PresentUI<AvatarSelectWindow>("AvatarSelectWindow");
	        avatarSelectWindow.ReceiveSettingsProposal (title, DisplayNumType.None, models, null, 1);
	        avatarSelectWindow.SetAnimationDictinary (CreateAnimationDictionary (models));
	        avatarSelectWindow.onDecide = (List<AvatarModel> avatars) => {
	            if (onSelected != null) {
	                onSelected(avatars[0]);
	            }
	        };
		}
	}

	/// <summary>
	/// Keeps avatars that can begin work and drops any with a hesitant received proposal or a
	/// rejected sent one. The rest is ordered: free adults, adults still proposing, married adults,
	/// each youngest first, then those under 18, oldest first.
	/// </summary>
	public List<AvatarModel> GetAbleToGoOutAvatarModels() {
		List<AvatarModel> list = new List<AvatarModel> (SingletonBehaviour<GameController>.Instance.Avatars);
		list.RemoveAll (m => !m.CanBeginWork);

		//求婚し終わっていて断られた人除く
		List<AvatarModel> list1 = new List<AvatarModel> (list);
		ProposalCollection pc = SingletonBehaviour<GameController>.Instance.Proposals;
		list1.RemoveAll (m => pc.Received.Exists (p => p.toAvatarId == m.id && p.Hesitant));
		list1.RemoveAll (m => pc.Sent.Exists (p => p.fromAvatarId == m.id && p.Rejected));

		//求婚権持っている人
		List<AvatarModel> free = list1.FindAll (m => m.Age >= 18 && !m.IsMarried && !pc.Proposing (m));
		list1.RemoveAll (m => free.Contains (m));
		// Subtracting ages gives ascending order: ages 30, 20, 25 become 20, 25, 30.
		free.Sort ((l, r) => l.Age - r.Age);

		//求婚し中だったり満了だったりな人
		List<AvatarModel> proposing = list1.FindAll (m => m.Age >= 18 && !m.IsMarried && pc.Proposing (m));
		list1.RemoveAll (m => proposing.Contains (m));
		proposing.Sort ((l, r) => l.Age - r.Age);

		//離婚はありません
		List<AvatarModel> married = list1.FindAll (m => m.Age >= 18 && m.IsMarried);
		list1.RemoveAll (m => married.Contains (m));
		married.Sort ((l, r) => l.Age - r.Age);

		//18歳以下
		List<AvatarModel> young = list1;
		young.Sort ((l, r) => r.Age - l.Age);

		List<AvatarModel> sorted = free;
		sorted.AddRange (proposing);
		sorted.AddRange (married);
		sorted.AddRange (young);

		return sorted;
	}

	/// <summary>
	/// Every model starts as Idle; Dictionary.Add throws if the same model appears twice.
	/// </summary>
	public Dictionary<AvatarModel, AnimationStatus> CreateAnimationDictionary (List<AvatarModel> models) {
		Dictionary<AvatarModel, AnimationStatus> dic = new Dictionary<AvatarModel, AnimationStatus> ();
		foreach (AvatarModel model in models) {
			dic.Add (model, AnimationStatus.Idle);
		}
		return dic;
	}
	
	/// <summary>
	/// Searches only working avatars; see FindModelByIDFromUnworkable for the others.
	/// </summary>
	public AvatarModel FindModelByID (int avatarID) {
		return workCollection.FindByID (avatarID);
	}

	public AvatarModel FindModelByIDFromUnworkable (int avatarID) {
		return unworkCollection.FindByID (avatarID);
	}
	
	public AvatarControl FindControlByID (int avatarID) {
		return controllers.Find (c => c.Id == avatarID);
	}

	public AvatarControl FindControlByHandoffID (int handoffAvatarID) {
		return butlerControllers.Find (a => a.Id == handoffAvatarID);
	}
	
	public AvatarAnimation FindAvatarAnimation(string name) {
		return aadb.Find (name);
	}

	/// <summary>
	/// The atlas cache is taken from this same GameObject and must exist before any atlas call.
	/// </summary>
	public override void SingleAwake ()
	{
		atlasCache = gameObject.GetComponent<AtlasCacheController> ();
	}
	
	/// <summary>
	/// The deco loop starts by name so StopEnjoyDecoRoutine can stop it, and only on the home
	/// territory.
	/// </summary>
	public void Initialize(AvatarCollection collection, bool isHome) {
		StartCoroutine (InitializeRoutine (collection, isHome));
		if (isHome)
			StartCoroutine ("EnjoyDecoRoutine");
	}
	
	IEnumerator InitializeRoutine(AvatarCollection collection, bool isHome) {
		IsReady = false;
		
		//一個前の職場から去ったあとのAvatarやButlerなど
		ClearAvatars();
		
		//愚直に做る
		atlasCache.Reserve(collection, SingletonBehaviour<GameController>.Instance.Avatars);
		// Atlases are created before the wait loop below, so packing for all models can go on at
		// once.
		atlasCache.Refresh();
		List<AvatarAtlas> atlasList = new List<AvatarAtlas> ();
		foreach (AvatarModel model in collection) {
            AvatarAtlas atlas = CreateAvatar(model,true);
			atlasList.Add (atlas);
		}
		
		//生成待ち
		while (atlasList.Exists(a => !a.IsReady)) {
			yield return null;
		}

        if (isHome) {

            // Skill-up popups come before birth popups, and only at home.
            CheckSkillUpAvatars ();

            CheckBornedAvatars ();
        }

		IsReady = true;
	}

	private void ClearAvatars() {
		workCollection.Clear ();
		unworkCollection.Clear ();
		unbornCollection.Clear ();
		DestroyAllControl ();
	}

	/// <summary>
	/// ShowedBorn is set as the popup is queued, so each birth is announced once.
	/// </summary>
	private void CheckBornedAvatars() {
		foreach (AvatarModel model in Unworkers) {
			if (!model.ShowedBorn) {
				model.ShowedBorn = true;
				string popupMessage = Localization.Format ("SimpleMessage.BornedAvatar", model.name);
				SingletonBehaviour<SimpleMessageNoticer> .Instance.Add (popupMessage, model);
			}
		}
	}

	/// <summary>
	/// Compares the saved record with current levels across seven skills, then saves the record so
	/// the same rise is not reported again.
	/// </summary>
	private void CheckSkillUpAvatars() {
		foreach (AvatarModel model in Workers) {
			AvatarRecord rec = model.GetRecord ();
			Skill newSkill = model.skill;
			PushSkillUpMessage (rec.cookingLevel, newSkill.CookingLevel, Skill.Type.Cooking, model);
			PushSkillUpMessage (rec.farmingLevel, newSkill.FarmingLevel, Skill.Type.Farming, model);
			PushSkillUpMessage (rec.fishingLevel, newSkill.FishingLevel, Skill.Type.Fishing, model);
			PushSkillUpMessage (rec.huntingLevel, newSkill.HuntingLevel, Skill.Type.Hunting, model);
			PushSkillUpMessage (rec.miningLevel, newSkill.MiningLevel, Skill.Type.Mining, model);
			PushSkillUpMessage (rec.smithingLevel, newSkill.SmithingLevel, Skill.Type.Smithing, model);
			PushSkillUpMessage (rec.tailoringLevel, newSkill.TailoringLevel, Skill.Type.Tailoring, model);
			model.UpdateSkillRecord ();
		}
	}

	/// <summary>
	/// Only a strict rise counts: record 3 and current 4 gives a message, equal levels give none.
	/// </summary>
	private void PushSkillUpMessage(int recordSkillLv, int avatarSkillLv, Skill.Type skillType, AvatarModel avatar) {
		if (avatarSkillLv > recordSkillLv) {
			string popupMessage = Localization.Format("SimpleMessage.SkillUp", avatar.name, Skill.GetName(skillType));
			SingletonBehaviour<SimpleMessageNoticer>.Instance.Add(popupMessage, avatar);
		}
	}
}
