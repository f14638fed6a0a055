/*
 * Holds one avatar's state and rules: identity, family links, birthday-based age, abilities,
 * skills, costume and appearance traits, work history. It also wraps the avatar REST endpoints
 * under ApiPath. Static methods fetch or create avatars and pass parsed results to callbacks.
 * Instance methods send changes for this avatar, and a few of them change local fields only after
 * the request succeeds. The nested Resource class turns the current trait genes and costume into
 * asset paths. The nested Traits class keeps two things in step: the flat trait id list, indexed
 * by Protocol, and a cached list of Gene objects built from it. Dummy builds fixed NPC avatars.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;
using CompareExtension;
using ZaldeTia;

public class AvatarModel  : BaseModel {
	public const int ThresholdRetire    = 3;
	public const int ThresholdStay      = 6;
	/// <summary>
	/// The age limits are inclusive bounds passed to IsBetween or to plain comparisons below.
	/// workableAgeMin is also used as a divisor in Ability.WorkEfficiency, Ability.WorkVelocity and
	/// MaxWorkload. Changing it therefore changes workload and efficiency results as well as the
	/// age gates.
	/// </summary>
	public const int childAgeMin        = 3;
	public const int adultAgeMin        = 15;
	const int retireAgeMin              = 20;
	public const int retireAgeMax       = 50;
	public const int workableAgeMin     = 10;
	const int gainFamiliesAgeMin        = 18;
	const int gainFamiliesAgeMax        = 45;
	const int pregnantAgeMin            = 18;
	const int pregnantAgeMax            = 45;
	const int schoolAgeMax              = 45;
	const int constructAgeMax           = 45;

	public string name;
	public int? spouseId;
	public int? fatherId;
	public int? motherId;
	public Gender gender;
	public int? familyId;
	public Origin origin;
	public bool retired;
	public GameTime birthday;
	public GameTime? busyUntil;
	public GameTime? pregnantAt;
	public PlayerModel user;
	public int? fixedAge;
	public NPCAvatar npc;
	public bool IsEnjoying { get; set; }
	/// <summary>
	/// fixedAge, when set, overrides the birthday calculation; the Dummy avatars rely on this to
	/// get stable ages. Otherwise the elapsed game time since birthday is divided by gameYear and
	/// truncated. For example, 2.9 game years elapsed gives 2, which still counts as IsBaby.
	/// </summary>
	public virtual int Age{
		get{
			if(fixedAge!=null){
				return fixedAge.Value;
			}
			var ts = GameTime.Now-birthday;
			return (int)(ts.TotalSeconds/gameYear);
		}
	}

	/// <summary>
	/// Retired avatars show a placeholder instead of their computed age.
	/// </summary>
	public string AgeToString () {
		return (retired ? "??" : Age.ToString());
	}

	/// <summary>
	/// Adds whole game years to the birthday. For example, BirthdayAt(15) is the moment this
	/// avatar's computed Age reaches adultAgeMin. A negative offset moves back in time.
	/// </summary>
	public GameTime BirthdayAt(int offsetYear){
		return birthday.AddSeconds ((double)offsetYear * gameYear);
	}

	/// <summary>
	/// Removes the locally stored record keyed by id. It needs a non-null id, because id.Value
	/// throws when id is null.
	/// </summary>
	public void DestroyRecord() {
		BaseStorage<AvatarStorage, AvatarRecord>.Delete (id.Value);
		Debug.Log ("Destroy Record:"+name);
	}

	/// <summary>
	/// Work, Traits and Resource are created here, each bound to this instance. Traits and Resource
	/// read parent.trait, gender and costume later, so they always reflect whatever those fields
	/// hold at the time of the call.
	/// </summary>
	public AvatarModel (){
		work = new Work ();
		traits = new Traits (this);
		resource = new Resource (this);
	}

	/// <summary>
	/// isAssign drives IsAvailable and IsBusy. It is independent of work.count, which AssignWork
	/// and CompleteWork manage.
	/// </summary>
	public void AssignFacility() {
		isAssign = true;
	}

	public void UnassignFacility() {
		isAssign = false;
	}

	public Ability ability = new Ability();
	public Costume costume = new Costume();
	public Skill skill = new Skill();
	public List<int> trait = new List<int>();

	public bool isHead;
	/// <summary>
	/// The stored flag only counts while the avatar is not retired, so retiring hides head status
	/// without clearing isHead.
	/// </summary>
	public bool IsHead {
		get { return isHead && !retired; }
		set { isHead = value; }
	}
	public bool IsButler {
		get { return npc == NPCAvatar.Butler; }
	}
	public bool IsMale {
		get { return gender == Gender.Male; }
	}
	public bool IsFemale {
		get { return gender == Gender.Female; }
	}
	public bool IsChild {
		// The upper bound is adultAgeMin-1, so if IsBetween includes both ends, ages 3 through 14
		// are children and the range meets IsAdult (Age >= 15) without overlap. Ages below 3 fall
		// under IsBaby instead.
		get { return Age.IsBetween(childAgeMin, adultAgeMin-1); }
	}
	public bool IsBaby {
		get { return Age < childAgeMin; }
	}
	public bool IsAdult {
		get { return Age >= adultAgeMin; }
	}
	public bool UnderGainFamiliesAgeMin{
		get { return Age < gainFamiliesAgeMin;}
	}
	/// <summary>
	/// True above gainFamiliesAgeMax, so a 46-year-old is too old while a 45-year-old is not.
	/// </summary>
	public bool OrderGainFamiliesAgeMax{
		get { return Age > gainFamiliesAgeMax;}
	}
	/// <summary>
	/// Needs both conditions: no spouseId, and Age within gainFamiliesAgeMin to gainFamiliesAgeMax.
	/// </summary>
	public bool CanMarry {
		get { return !IsMarried && Age.IsBetween(gainFamiliesAgeMin, gainFamiliesAgeMax); }
	}
	public bool IsMarried {
		get { return spouseId != null; }
	}
	/// <summary>
	/// Compares the stored birthday with the current game time, so an avatar whose birthday lies in
	/// the future counts as not yet born.
	/// </summary>
	public bool IsBorn {
		get { return birthday < GameTime.Now; }
	}
	public bool marriageActivity = false;

	/// <summary>
	/// Availability depends only on the facility assignment flag, and IsBusy is its exact negation.
	/// </summary>
	public bool IsAvailable { get { return !isAssign; } }
	public bool IsBusy { get { return !IsAvailable; } }
	private bool isAssign;
	public bool dummy = false;
	public string atlasName;

	public bool MarriageActivity {
		get {
			return marriageActivity;
		}
	}

	public bool FetchableFriend {
		get { 
			return Age.IsBetween(gainFamiliesAgeMin, gainFamiliesAgeMax);
		}
	}

	public bool Schoolable {
		get { return Age.IsBetween(workableAgeMin, schoolAgeMax); }
	}

	public bool CanConstruct {
		get { return Age.IsBetween(workableAgeMin, constructAgeMax); }
	}
	public bool CanBeginWork {
		get { return Age >= workableAgeMin; }
	}
	public bool Workable {
		// Uses the literal 10 as its lower bound, which matches workableAgeMin now but will not
		// follow it if the constant changes. The upper bound stops one year before retireAgeMax.
		get { return Age.IsBetween(10, retireAgeMax-1); }
	}
	/// <summary>
	/// The retire windows do not overlap: CanRetire covers 20 through 49, and CanForceRetire starts
	/// at 50.
	/// </summary>
	public bool CanRetire {
		get { return Age.IsBetween(retireAgeMin, retireAgeMax-1); }
	}
	public bool CanForceRetire {
		get {
			return Age >= retireAgeMax;
		}
	}
	/// <summary>
	/// Returns true only when this avatar is locally born (Origin.Local), both ids are set, and the
	/// given avatar's id equals this avatar's father or mother id. Adopted, foreign and NPC avatars
	/// are never reported as children here.
	/// </summary>
	public bool IsChildOf(AvatarModel avatar) {
		if (id == null) {
			return false;
		}
		if (avatar.id == null) {
			return false;
		}
		if (fatherId == null && motherId == null) {
			return false;
		}
		if (origin != Origin.Local) {
			return false;
		}
		return avatar.id == fatherId || avatar.id == motherId;
	}
	public bool IsAdopted {
		get { return origin == Origin.Adopted; }
	}
	/// <summary>
	/// Reads the other avatar's spouseId, so the result is true when that avatar points at this
	/// one, whatever this avatar's own spouseId holds.
	/// </summary>
	public bool IsSpouseOf(AvatarModel avatar) {
		if (id == null) {
			return false;
		}
		if (avatar.spouseId == null) {
			return false;
		}
		return avatar.spouseId == id;
	}
	/// <summary>
	/// Sharing just one non-null parent id is enough, so half siblings count. The ids of the two
	/// avatars are not compared; DetailRelationshipOf handles the same-avatar case before it calls
	/// this.
	/// </summary>
	public bool IsBrothersOf(AvatarModel avatar) {
		if (id == null) {
			return false;
		}
		if (fatherId != null && fatherId == avatar.fatherId) {
			return true;
		}
		if (motherId != null && motherId == avatar.motherId) {
			return true;
		}
		return false;
	}

	public int GetRankPointCaseMarriage(int modifierMe, int modifierPartner)
	{
		// Caps the partner's modifier at twice this avatar's modifier. For example, me 30 and
		// partner 70 gives min(70, 60) = 60, while partner 50 gives 50.
		int rankPoint = ( modifierPartner <= ( modifierMe * 2 ) ) ? modifierPartner : ( modifierMe * 2 );
		return rankPoint;
	}

	/// <summary>
	/// Builds a detached copy. Ability, Costume, Skill and the trait list are fresh objects, so
	/// editing the clone leaves this avatar untouched. Fields not assigned here, such as origin,
	/// fixedAge, npc, isHead and marriageActivity, keep their defaults. work comes from the
	/// constructor, so the work history starts empty. Only the costume ids are copied; their master
	/// lookups are resolved again lazily.
	/// </summary>
	public AvatarModel Clone() {
		var clone = new AvatarModel();
		clone.id = id;
		clone.name = name;
		clone.spouseId = spouseId;
		clone.fatherId = fatherId;
		clone.motherId = motherId;
		clone.gender = gender;
		clone.familyId = familyId;
		clone.retired = retired;
		clone.birthday = birthday;
		clone.busyUntil = busyUntil;
		clone.pregnantAt = pregnantAt;
		clone.ability = new Ability ();
		clone.ability.charm = ability.charm;
		clone.ability.favorite = ability.favorite;
		clone.ability.intelligence = ability.intelligence;
		clone.ability.personality = ability.personality;
		clone.ability.vitality = ability.vitality;
		clone.costume = new Costume ();
		clone.costume.mstCostumeColorId = costume.mstCostumeColorId;
		clone.costume.mstCostumeId = costume.mstCostumeId;
		clone.skill = new Skill ();
		clone.skill.cookingPoint = skill.cookingPoint;
		clone.skill.farmingPoint = skill.farmingPoint;
		clone.skill.fishingPoint = skill.fishingPoint;
		clone.skill.huntingPoint = skill.huntingPoint;
		clone.skill.miningPoint = skill.miningPoint;
		clone.skill.smithingPoint = skill.smithingPoint;
		clone.skill.tailoringPoint = skill.tailoringPoint;
		// The trait list is copied before a new Traits is built on the clone, so the clone's gene
		// cache is built later from its own list, not shared with this avatar's genes.
		clone.trait = new List<int> (trait);
		clone.traits = new Traits (clone);
		clone.clarified = clarified;
		return clone;
	}

	public AvatarRecord GetRecord () {
		// GetOrCreate keys the stored record by id, so this avatar must already have an id.
		return BaseStorage<AvatarStorage, AvatarRecord>.GetOrCreate (id.Value);
	}

	/// <summary>
	/// Copies the computed level of each skill into the stored record. The raw point fields are not
	/// stored, so run this after point changes if the record should match.
	/// </summary>
	public void UpdateSkillRecord () {
		var record = BaseStorage<AvatarStorage, AvatarRecord>.GetOrCreate (id.Value);

		record.cookingLevel = skill.CookingLevel;
		record.farmingLevel = skill.FarmingLevel;
		record.fishingLevel = skill.FishingLevel;
		record.huntingLevel = skill.HuntingLevel;
		record.miningLevel = skill.MiningLevel;
		record.smithingLevel = skill.SmithingLevel;
		record.tailoringLevel = skill.TailoringLevel;
	}

	/// <summary>
	/// Both accessors go through GetOrCreate, so reading the flag for an avatar that has no record
	/// creates one.
	/// </summary>
	public bool ShowedBorn {
		get {
			var record = BaseStorage<AvatarStorage, AvatarRecord>.GetOrCreate (id.Value);
			return record.born;
		}
		set {
			var record = BaseStorage<AvatarStorage, AvatarRecord>.GetOrCreate (id.Value);
			record.born = value;
		}
	}

	public struct PowerupResult
	{
		public int upperValue;
	}

	/// <summary>
	/// The Common, Male and Female categories of each stat all add result.upperValue to the same
	/// ability or skill point field. For example, CharmMale with upperValue 5 raises charm by 5.
	/// Any other category only logs and changes nothing.
	/// </summary>
	public void PowerUpStatus(MstItem mstItem, PowerupResult result)
	{
		switch (mstItem.category) {
		case ItemCategory.VitalityCommon:
		case ItemCategory.VitalityMale:
		case ItemCategory.VitalityFemale:
			ability.vitality += result.upperValue;
			break;
		case ItemCategory.IntelligenceCommon:
		case ItemCategory.IntelligenceMale:
		case ItemCategory.IntelligenceFemale:
			ability.intelligence += result.upperValue;
			break;		
		case ItemCategory.CharmCommon:
		case ItemCategory.CharmMale:
		case ItemCategory.CharmFemale:
			ability.charm += result.upperValue;
			break;
		case ItemCategory.PersonalityCommon:
		case ItemCategory.PersonalityMale:
		case ItemCategory.PersonalityFemale:
			ability.personality += result.upperValue;
			break;
		case ItemCategory.FarmingCommon:
		case ItemCategory.FarmingMale:
		case ItemCategory.FarmingFemale:
			skill.farmingPoint += result.upperValue;
			break;
		case ItemCategory.FishingCommon:
		case ItemCategory.FishingMale:
		case ItemCategory.FishingFemale:
			skill.fishingPoint += result.upperValue;
			break;
		case ItemCategory.HuntingCommon:
		case ItemCategory.HuntingMale:
		case ItemCategory.HuntingFemale:
			skill.huntingPoint += result.upperValue;
			break;
		case ItemCategory.MiningCommon:
		case ItemCategory.MiningMale:
		case ItemCategory.MiningFemale:
			skill.miningPoint += result.upperValue;
			break;
		case ItemCategory.SmithingCommon:
		case ItemCategory.SmithingMale:
		case ItemCategory.SmithingFemale:
			skill.smithingPoint += result.upperValue;
			break;
		case ItemCategory.CookingCommon:
		case ItemCategory.CookingMale:
		case ItemCategory.CookingFemale:
			skill.cookingPoint += result.upperValue;
			break;
		case ItemCategory.TailoringCommon:
		case ItemCategory.TailoringMale:
		case ItemCategory.TailoringFemale:
			skill.tailoringPoint += result.upperValue;
			break;
		default:
			Debug.Log ("mstItem.category not found.");
			break;
		}

	}

    private static readonly string ApiPath = "/api/avatars";

	/// <summary>
	/// Fetches all avatars from ApiPath and hands the parsed array to onSuccess through a wrapping
	/// delegate.
	/// </summary>
	public static void Index(Action<AvatarModel[]> onSuccess, Action onError=null) {
		var cb = new Action<AvatarModel[]>((AvatarModel[] models) => {
			onSuccess(models);
		});
		Net.HTTP.GetAndParse(ApiPath, null, cb);
	}

	public static void Show(int id, Action<AvatarModel> onSuccess, Action onError=null) {
		var cb = new Action<AvatarModel>((AvatarModel model) => {
			onSuccess(model);
		});
		// The error handler calls onError only when the caller supplied one, and then returns true
		// to the HTTP layer.
		Net.HTTP.GetAndParse(EntryPoint(ApiPath, id), null, cb, null, (http) => {
			if (onError != null) onError();
			return true;
		});
	}


	/// <summary>
	/// Candidate lists come back as NpcAvatarModel rather than AvatarModel. onConflict is passed
	/// straight to the HTTP call.
	/// </summary>
	public static void AdoptionCandidates(Action<NpcAvatarModel[]> onSuccess, Action<string> onConflict) {
		var cb = new Action<NpcAvatarModel[]>((NpcAvatarModel[] models) => {
			onSuccess(models);
		});
		Net.HTTP.GetAndParse(ApiPath + "/adoptables/candidates", null, cb,onConflict);
	}

	public static void AdoptionCreate(NpcAvatarModel candidate, Action<AvatarModel> onSuccess, Action<string> onConflict=null) {
		var data = new WWWForm();
		data.AddField("id", candidate.hashCode);
		var cb = new Action<AvatarModel>((AvatarModel model) => {
			onSuccess(model);
		});
		Net.HTTP.PostAndParse(ApiPath+"/adoptables", data, cb, onConflict);
	}

	/// <summary>
	/// Posts the same form as AdoptionCreate, with candidate.hashCode in the id field, and differs
	/// only in the force_create path.
	/// </summary>
	public static void ForceAdoptionCreate(NpcAvatarModel candidate, Action<AvatarModel> onSuccess, Action<string> onConflict=null) {
		var data = new WWWForm();
		data.AddField("id", candidate.hashCode);
		var cb = new Action<AvatarModel>((AvatarModel model) => {
			onSuccess(model);
		});
		Net.HTTP.PostAndParse(ApiPath+"/adoptables/force_create", data, cb, onConflict);
	}

	/// <summary>
	/// Inheritance mirrors the adoption pair: a candidate list, then a create request keyed by the
	/// chosen candidate's hashCode.
	/// </summary>
	public static void InheritanceCandidates(Action<NpcAvatarModel[]> onSuccess, Action<string> onConflict) {
		var cb = new Action<NpcAvatarModel[]>((NpcAvatarModel[] models) => {
			onSuccess(models);
		});
		Net.HTTP.GetAndParse(ApiPath + "/inheritables/candidates", null, cb,onConflict);
	}

	public static void InheritanceCreate(NpcAvatarModel candidate, Action<AvatarModel> onSuccess, Action<string> onConflict=null) {
		var data = new WWWForm();
		data.AddField("id", candidate.hashCode);
		var cb = new Action<AvatarModel>((AvatarModel model) => {
			onSuccess(model);
		});
		Net.HTTP.PostAndParse(ApiPath+"/inheritables", data, cb, onConflict);
	}

	public enum Gender {
		Male,
		Female
	}
	public enum Origin {
		Local,
		Foreign,
		Npc,
		Adopted
	}
	/// <summary>
	/// Builds the query as a form, and each filter is optional. Ages of 0 or less are left out. The
	/// marriage flag is sent only when true. Gender and rank category are always sent as their enum
	/// integers.
	/// </summary>
	public static void Search(
		int ageMin,
		int ageMax,
		Gender gender,
		RankCategory rankCategory,
		Skill.Type skill1Type,
		int skill1Level,
		Skill.Type skill2Type,
		int skill2Level,
		Skill.Type skill3Type,
		int skill3Level,
		bool marriageActivity,
		Action<AvatarModel[]> onSuccess, Action onError=null) {
		var data = new WWWForm ();
		if (ageMin > 0) {
			data.AddField ("age_min", ageMin);
		}
		if (ageMax > 0) {
			data.AddField ("age_max", ageMax);
		}
		data.AddField ("gender", (int)gender);
		data.AddField ("rank_category", (int)rankCategory);

		if (marriageActivity) {
			data.AddField ("marriage_activity", "true");
		}

		// Skill.Type.TypeCount marks an unused slot. Slots are sent under the fixed indexes 0, 1
		// and 2 whatever the other slots hold, so with slot 1 unused the request has skill[0] and
		// skill[2] only.
		if (skill1Type != Skill.Type.TypeCount) {
			data.AddField ("skill[0][type_id]", (int)skill1Type);
			data.AddField ("skill[0][level]", skill1Level);
		}
		if (skill2Type != Skill.Type.TypeCount) {
			data.AddField ("skill[1][type_id]", (int)skill2Type);
			data.AddField ("skill[1][level]", skill2Level);
		}
		if (skill3Type != Skill.Type.TypeCount) {
			data.AddField ("skill[2][type_id]", (int)skill3Type);
			data.AddField ("skill[2][level]", skill3Level);
		}

		var cb = new Action<AvatarModel[]>((AvatarModel[] models) => {
			// Target is the object the callback was bound to. For a UnityEngine.Object,
			// Equals(null) is true once that object has been destroyed, and in that case the
			// results are dropped instead of being delivered.
			if (onSuccess.Target.Equals(null)==false) {
				onSuccess(models);
			} 
		});
		Net.HTTP.GetAndParse(ApiPath + "/search", data, cb);
	}

	/// <summary>
	/// Sends the target avatar id and a gender, and delivers results under the same
	/// destroyed-target check as Search.
	/// </summary>
	public static void Suggest(int target_avatar_id, Gender gender,
		Action<AvatarModel[]> onSuccess, Action onError=null) {
		var data = new WWWForm();
		data.AddField ("gender", (int)gender);
		data.AddField ("avatar_id", target_avatar_id);
		var cb = new Action<AvatarModel[]>((AvatarModel[] models) => {
			if (onSuccess.Target.Equals(null)==false) {
				onSuccess(models);
			}
		});
		Net.HTTP.GetAndParse(ApiPath + "/search/suggest", data, cb);
	}

	public static void ClarifiedSingles(int page, AvatarModel model,
		Action<PagerAvatarModel> onSuccess, Action onError=null) {
		// Sends the gender opposite to the given avatar's, written as an enum integer. Gender.Male
		// is 0 and Female is 1, so a male model sends 1, which is (int)Gender.Female. The page
		// number is passed through unchanged, and results arrive wrapped in a PagerAvatarModel.
		int targetGender = model.gender == Gender.Male ? 1 : 0;
		var data = new WWWForm();
		data.AddField ("gender", targetGender);
		data.AddField ("page", page);
		var cb = new Action<PagerAvatarModel>((PagerAvatarModel pager) => {
			onSuccess (pager);
		});
		Net.HTTP.GetAndParse(ApiPath+"/search/clarified_singles", data, cb);
	}

	/// <summary>
	/// Issues a PATCH on this avatar's clarify action. onSuccess gets no payload, and a conflict
	/// message goes to onConflict only if one was given.
	/// </summary>
	public void Clarify(Action onSuccess, Action<string> onConflict=null) {
        Net.HTTP.Patch(EntryPoint(ApiPath, id.Value, "clarify"),null,(ZaldeTia.HTTP http)=>{
			onSuccess();
		}, (string message) => {
            if(onConflict!=null) onConflict(message);
        });
	}

	public bool clarified;

	/// <summary>
	/// The server replies with a CalculatedModel that is passed to onSuccess; no local field such
	/// as retired is changed here.
	/// </summary>
	public void Retire(Action<CalculatedModel> onSuccess, Action onError=null) {
		Net.HTTP.PatchAndParse(EntryPoint(ApiPath, id.Value, "retire"),null,(CalculatedModel model) => {
			onSuccess(model);
		});
	}

	/// <summary>
	/// Uses PUT on the inherit action, and the conflict handler calls onConflict without a null
	/// check, so callers must pass one.
	/// </summary>
	public void Inherit(Action<CalculatedModel> onSuccess, Action<string> onConflict) {
		Net.HTTP.PutAndParse(EntryPoint(ApiPath, id.Value, "inherit"),null,(CalculatedModel model) => {
			onSuccess(model);
		}, (string msg) => { onConflict(msg); });
	}

	public bool hasProposals;

	/// <summary>
	/// Sends every entry of the trait list under the repeated key trait[] in list order. That order
	/// is the Protocol index order, so the position of each id carries its meaning.
	/// </summary>
	public void TraitManipulate(Action onSuccess, Action onError=null) {
		WWWForm requestBody = new WWWForm();
		for ( var i = 0 ; i < trait.Count; i++ ){
			requestBody.AddField ("trait[]",trait[i]);
		}
		Net.HTTP.Patch(ApiPath+string.Format("/{0}",id)+ "/traits/manipulate", requestBody, (ZaldeTia.HTTP http) =>{
			onSuccess();
		});
	}

    /// <summary>
    /// The local name is overwritten only inside the success callback, so a failed request leaves
    /// the old name in place.
    /// </summary>
    public void Update(string name, Action onSuccess, Action<string> onFailed)
    {
        var data = new WWWForm();
        data.AddField("name", name);
        Net.HTTP.Patch(EntryPoint(ApiPath, id.Value), data, (ZaldeTia.HTTP http) =>
        {
            this.name = name;
            onSuccess();
        }, (string msg) => { onFailed(msg); });
    }

	/// <summary>
	/// The deactivation field is added only when the flag is currently on. The local flag is
	/// flipped only after the PATCH succeeds, so local state and request stay consistent if the
	/// call fails.
	/// </summary>
	public void ToggleMarriageActivity(Action onSuccess){
		var data = new WWWForm();
		if (marriageActivity) {
			data.AddField ("deactivation", "true");
		} 
		Net.HTTP.Patch(EntryPoint(ApiPath, id.Value, "marriage_activation"), data, (ZaldeTia.HTTP http) => {
			marriageActivity = !marriageActivity;
			if(onSuccess != null) onSuccess(); 
		});
	}

	/// <summary>
	/// The server's PowerupResult is passed on unchanged. It has the shape PowerUpStatus takes for
	/// applying the gain to local stats.
	/// </summary>
	public void PowerUp(int mstItemId, Action<PowerupResult> onSuccess, Action<string> onConflict) {
		var data = new WWWForm();
		data.AddField("mst_item_id", mstItemId);

        Net.HTTP.PatchAndParse(EntryPoint(ApiPath, id.Value, "power_up"), data, (PowerupResult result) =>
        {
            onSuccess(result);
        }, (string msg) =>
        {
            onConflict(msg);
		});
	}

	public enum DetailRelationship {
		Myself,
		Son,
		Daughter,
		Husband,
		Wife,
		Brother,
		YoungerBrother,
		Sister,
		YoungerSister,
		None
	}

	// 関係性のチェック
	public DetailRelationship DetailRelationshipOf(AvatarModel model) {
		// Describes how the given model relates to this avatar. The checks run in a fixed order:
		// missing id, same id, spouse, child, sibling. An avatar that matches several checks gets
		// the first one. Without an id on this avatar the result is always None.
		if (id == null) {
			return DetailRelationship.None;
		}
		if (id == model.id) {
			return DetailRelationship.Myself;
		}
		// model.IsSpouseOf(this) is true when this avatar's spouseId equals model.id. The label
		// then follows model's gender.
		if (model.IsSpouseOf (this)) {
			if (model.IsFemale) {
				return DetailRelationship.Wife;
			} else {
				return DetailRelationship.Husband;
			}
		}
		if (model.IsChildOf (this)) {
			if (model.IsFemale) {
				return DetailRelationship.Daughter;
			} else {
				return DetailRelationship.Son;
			}
		}
		if (model.IsBrothersOf (this)) {
			if (model.IsFemale) {
				// The comparison is strict, so a sibling of equal age is labelled younger.
				if (model.Age > Age) {
					return DetailRelationship.Sister;
				} else {
					return DetailRelationship.YoungerSister;
				}

			} else {
				if (model.Age > Age) {
					return DetailRelationship.Brother;
				} else {
					return DetailRelationship.YoungerBrother;
				}
			}
		}
		return DetailRelationship.None;
	}

	/// <summary>
	/// Reads the nextCrystal entry from the returned dictionary; if the key is missing, the
	/// dictionary indexer throws inside the callback.
	/// </summary>
	public void NextChildrenCrystal(Action<int> onSuccess) {
		Net.HTTP.GetAndParse<Dictionary<string, int>>(ApiPath + "/" + id.Value + "/children",null, delegate(Dictionary<string, int> data) {
			onSuccess (data["nextCrystal"]);
		});
	}

	/// <summary>
	/// Posts crystalCheckSum in the crystal field to this avatar's children endpoint, and the
	/// created child avatar goes to onSuccess.
	/// </summary>
	public void CreateChildren(int crystalCheckSum, Action<AvatarModel> onSuccess, Action<string> onConflict) {
		var data = new WWWForm();
		data.AddField ("crystal", crystalCheckSum);
		Net.HTTP.PostAndParse<AvatarModel>(ApiPath + "/" + id.Value + "/children",data, (AvatarModel children) => {
			onSuccess (children);
		}, (string message) => {
			onConflict (message);
		});
	}

	/// <summary>
	/// Chooses a localization key by NPC kind. Every NPC value not listed here, including non-NPC
	/// avatars, falls to the Other key.
	/// </summary>
	public string CannotClarifyMessage {
		get {
			switch (npc) {
			case NPCAvatar.Butler:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.Butler");
			case NPCAvatar.Maid:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.Maid");
			case NPCAvatar.PhysicalTeacher:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.PhysicalTeacher");
			case NPCAvatar.BrainTeacher:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.BrainTeacher");
			case NPCAvatar.AlmightyTeacher:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.AlmightyTeacher");
			case NPCAvatar.CharmTeacher:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.CharmTeacher");
			default:
				return Localization.Get ("AvatarCommentWindow.CannotClarify.Other");
			}
		}
	}

	/// <summary>
	/// Thresholds are checked from the top down, so the first one the value reaches wins. For
	/// example, 85 stops at the 80 tier and 100 or more gets the top label. A negative value
	/// matches no branch and keeps the initial label.
	/// </summary>
	public string IntelligenceText {
		get {
			var value = ability.intelligence;
			var text = "ふつう";
			if (value >= 100) {
				text = "天才";
			} else if (value >= 80) {
				text = "秀才";
			} else if (value >= 50) {
				text = "優秀";
			} else if (value >= 20) {
				text = "ふつう";
			} else if (value >= 1) {
				text = "びみょう";
			} else if (value >= 0) {
				text = "仏";
			}
			return text;
		}
	}

	/// <summary>
	/// Uses the same thresholds as IntelligenceText (100, 80, 50, 20, 1, 0) with different labels
	/// for the upper tiers.
	/// </summary>
	public string VitalityText {
		get {
			var value = ability.vitality;
			var text = "ふつう";
			if (value >= 100) {
				text = "天才";
			} else if (value >= 80) {
				text = "鉄人";
			} else if (value >= 50) {
				text = "アスリート";
			} else if (value >= 20) {
				text = "ふつう";
			} else if (value >= 1) {
				text = "びみょう";
			} else if (value >= 0) {
				text = "仏";
			}
			return text;
		}
	}

	/// <summary>
	/// Charm also uses the 100, 80, 50, 20, 1, 0 ladder.
	/// </summary>
	public string CharmText {
		get {
			var value = ability.charm;
			var text = "ふつう";
			if (value >= 100) {
				text = "天才";
			} else if (value >= 80) {
				text = "カリスマ";
			} else if (value >= 50) {
				text = "モテモテ";
			} else if (value >= 20) {
				text = "ふつう";
			} else if (value >= 1) {
				text = "びみょう";
			} else if (value >= 0) {
				text = "仏";
			}
			return text;
		}
	}

	/// <summary>
	/// Personality has its own thresholds: 100, 90, 60, 30, 1, 0. Its initial label is the same one
	/// used for exactly 0, so negative values get that label too.
	/// </summary>
	public string PersonalityText {
		get {
			var value = ability.personality;
			var text = "仏";
			if (value >= 100) {
				text = "神";
			} else if (value >= 90) {
				text = "自由人";
			} else if (value >= 60) {
				text = "気まま";
			} else if (value >= 30) {
				text = "ふつう";
			} else if (value >= 1) {
				text = "すなお";
			} else if (value >= 0) {
				text = "仏";
			}
			return text;
		}
	}

	/// <summary>
	/// Trait拡張とResource拡張をして、クラス汚さないようにする
	/// </summary>
	public Traits traits;
	/// <summary>
	/// traits and resource are created by the constructor, and Clone and Dummy.Wataru replace
	/// traits with a new instance bound to the right avatar.
	/// </summary>
	public Resource resource;

	/// <summary>
	/// Builds asset bundle paths and in-asset object names from the parent's genes, costume and
	/// gender. Each BindAssetPath pairs a fixed object key with a generated name.
	/// </summary>
	public class Resource{
		public AvatarModel parent;
		public enum DisplayDirection {
			Front,
			Back
		}
		public enum PathDirection {
			None,
			Left,
			Right,
			Front,
			Back,
			Center
		}
        public Resource(AvatarModel avatarModel)
        {
			parent = avatarModel;
		}

		/// <summary>
		/// Looks up the gene for the category and option and builds a folder path from it. The
		/// format is
		/// AvatarTraits/&lt;g&gt;/&lt;parts&gt;/&lt;rp&gt;/&lt;g&gt;_&lt;parts&gt;_&lt;rp&gt;_&lt;color
		/// image&gt;, where g is f or m. For example, a female eye gives
		/// AvatarTraits/f/eye/&lt;rp&gt;/f_eye_&lt;rp&gt;_&lt;img&gt;. The lookup needs a gene with
		/// exactly that category and option.
		/// </summary>
		private string GenerateBindAssetPath(string partsName, MstAvatarTrait.Category category, Traits.Option option = Traits.Option.None) {
			var builder = new System.Text.StringBuilder (); 
			var data = parent.traits.FindByMstAvatarTraitCategory(category, option);
			builder.Append ("AvatarTraits");
			builder.Append ("/");
			builder.Append (GenderPrefix ());
			builder.Append ("/");
			builder.Append (partsName);
			builder.Append ("/");
			builder.Append(data.MstAvatarTrait.ResourcePath(parent.gender));
			builder.Append ("/");
			builder.Append (GenderPrefix ());
			builder.Append ("_");
			builder.Append (partsName);
			builder.Append ("_");
			builder.Append (data.MstAvatarTrait.ResourcePath (parent.gender));
			builder.Append ("_");
			builder.Append(data.MstAvatarTraitColor.imagePath);
			return builder.ToString ();
		}

		/// <summary>
		/// Object names take the form &lt;g&gt;_&lt;category name&gt;_&lt;trait file&gt;_&lt;color
		/// file&gt;_&lt;display&gt;_&lt;parts&gt;&lt;suffix&gt;. Display is the DisplayDirection
		/// integer, so Front gives 0 and Back gives 1. The category name comes from
		/// CategoryName(option), so the body parts, which use Option.Body, can get a name different
		/// from the face.
		/// </summary>
		private string GenerateBindAssetObjectPath
		(string partsName, MstAvatarTrait.Category category, DisplayDirection display = DisplayDirection.Front
			, PathDirection direction = PathDirection.None 
			, Traits.Option option = Traits.Option.None) {
			var data = parent.traits.FindByMstAvatarTraitCategory(category, option);
			var categoryName = data.MstAvatarTrait.CategoryName (option);
			var builder = new System.Text.StringBuilder ();
			builder.Append (GenderPrefix ());
			builder.Append ("_");
			builder.Append (categoryName);
			builder.Append ("_");
			builder.Append (data.MstAvatarTrait.FileNameFormatResourcePath(parent.gender));
			builder.Append ("_");
			builder.Append (data.MstAvatarTraitColor.FileNameFormatResourcePath);
			builder.Append ("_");
			builder.Append (((int)display).ToString());
			builder.Append ("_");
			builder.Append (partsName);
			// Only Left, Right, Front and Back add a suffix here, so None and Center leave the
			// name unsuffixed, unlike the costume version which adds _C.
			switch (direction) {
			case PathDirection.Left:
				builder.Append("_L");
				break;
			case PathDirection.Right:
				builder.Append ("_R");
				break;
			case PathDirection.Front:
				builder.Append ("_F");
				break;
			case PathDirection.Back:
				builder.Append ("_B");
				break;
			}
			return builder.ToString ();
		}

		/// <summary>
		/// The body, arms and legs all come from the Face-category gene that has Option.Body, so
		/// they share its trait and face color. Each part gets a front (b_0) and a back (b_1)
		/// entry, and arms and legs also have left and right entries.
		/// </summary>
		public BindAssetPath BaseBindAssetPath() {
			var assetPath = new BindAssetPath ();
			#region #body-body
			assetPath.assetPath = GenerateBindAssetPath ("base", MstAvatarTrait.Category.Face, Traits.Option.Body);
			assetPath.AddPartsPath ("b_0_body_000_00", GenerateBindAssetObjectPath("body", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.None, Traits.Option.Body));
			assetPath.AddPartsPath ("b_1_body_000_00", GenerateBindAssetObjectPath("body", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.None, Traits.Option.Body));
			#endregion
			#region #arm
			assetPath.AddPartsPath ("b_0_arm_000_00_L", GenerateBindAssetObjectPath("arm", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.Left, Traits.Option.Body));
			assetPath.AddPartsPath ("b_0_arm_000_00_R", GenerateBindAssetObjectPath("arm", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.Right, Traits.Option.Body));
			assetPath.AddPartsPath ("b_1_arm_000_00_L", GenerateBindAssetObjectPath("arm", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.Left, Traits.Option.Body));
			assetPath.AddPartsPath ("b_1_arm_000_00_R", GenerateBindAssetObjectPath("arm", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.Right, Traits.Option.Body));
			#endregion
			#region #leg
			assetPath.AddPartsPath ("b_0_leg_000_00_L", GenerateBindAssetObjectPath("leg", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.Left, Traits.Option.Body));
			assetPath.AddPartsPath ("b_0_leg_000_00_R", GenerateBindAssetObjectPath("leg", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.Right, Traits.Option.Body));
			assetPath.AddPartsPath ("b_1_leg_000_00_L", GenerateBindAssetObjectPath("leg", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.Left, Traits.Option.Body));
			assetPath.AddPartsPath ("b_1_leg_000_00_R", GenerateBindAssetObjectPath("leg", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.Right, Traits.Option.Body));
			#endregion
			return assetPath;
		}
		/// <summary>
		/// Uses the Option.None face gene, which Genes builds alongside the Body gene from the same
		/// trait and color slots.
		/// </summary>
		public BindAssetPath HeadBindAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("head", MstAvatarTrait.Category.Face);
			assetPath.AddPartsPath ("b_0_head_000_00", GenerateBindAssetObjectPath("head", MstAvatarTrait.Category.Face, 
				DisplayDirection.Front, PathDirection.None,Traits.Option.None));
			assetPath.AddPartsPath ("b_1_head_000_00", GenerateBindAssetObjectPath("head", MstAvatarTrait.Category.Face, 
				DisplayDirection.Back, PathDirection.None,Traits.Option.None));
			return assetPath;
		}
		/// <summary>
		/// When the back hair gene holds a set hair, the front hair objects are taken from the back
		/// hair's asset, so one asset supplies both halves. Otherwise the front hair gene is used.
		/// </summary>
		public BindAssetPath FrontHairBindAssetPath() {
			var assetPath = new BindAssetPath ();
            if(parent.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair).MstAvatarTrait.setHair)
            {
                assetPath.assetPath = GenerateBindAssetPath("hair", MstAvatarTrait.Category.BackHair);
				assetPath.AddPartsPath("m_0_hair_000_00_F", GenerateBindAssetObjectPath("hair", MstAvatarTrait.Category.BackHair, DisplayDirection.Front, PathDirection.Front));
				assetPath.AddPartsPath("m_1_hair_000_00_F", GenerateBindAssetObjectPath("hair", MstAvatarTrait.Category.BackHair, DisplayDirection.Back, PathDirection.Front));
            }else{
				assetPath.assetPath = GenerateBindAssetPath ("hair", MstAvatarTrait.Category.FrontHair);
				assetPath.AddPartsPath ("m_0_hair_000_00_F", GenerateBindAssetObjectPath ("hair", MstAvatarTrait.Category.FrontHair, DisplayDirection.Front, PathDirection.Front));
				assetPath.AddPartsPath ("m_1_hair_000_00_F", GenerateBindAssetObjectPath ("hair", MstAvatarTrait.Category.FrontHair, DisplayDirection.Back, PathDirection.Front));
            }
			return assetPath;
		}

		/// <summary>
		/// Takes the front hair's asset only when the front is a set hair and the back is not. So
		/// when both are set hairs, the back hair gene is used here too.
		/// </summary>
		public BindAssetPath BackHairBindAssetPath() {
			var assetPath = new BindAssetPath ();
            if(parent.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.FrontHair).MstAvatarTrait.setHair
                && !parent.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair).MstAvatarTrait.setHair)
			{
				assetPath.assetPath = GenerateBindAssetPath("hair", MstAvatarTrait.Category.FrontHair);
				assetPath.AddPartsPath("m_0_hair_000_00_B", GenerateBindAssetObjectPath("hair", MstAvatarTrait.Category.FrontHair, DisplayDirection.Front, PathDirection.Back));
				assetPath.AddPartsPath("m_1_hair_000_00_B", GenerateBindAssetObjectPath("hair", MstAvatarTrait.Category.FrontHair, DisplayDirection.Back, PathDirection.Back));                       
            }else{
				assetPath.assetPath = GenerateBindAssetPath ("hair", MstAvatarTrait.Category.BackHair);
				assetPath.AddPartsPath ("m_0_hair_000_00_B", GenerateBindAssetObjectPath ("hair", MstAvatarTrait.Category.BackHair, DisplayDirection.Front, PathDirection.Back));
				assetPath.AddPartsPath ("m_1_hair_000_00_B", GenerateBindAssetObjectPath ("hair", MstAvatarTrait.Category.BackHair, DisplayDirection.Back, PathDirection.Back));
            }
			return assetPath;
		}
		
		/// <summary>
		/// Each eye has its own gene, which differs only in color, and both use the same eye trait.
		/// </summary>
		public BindAssetPath EyeLBindAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("eye", MstAvatarTrait.Category.Eye, Traits.Option.LeftEye);
			assetPath.AddPartsPath ("m_0_eye_000_00_L", GenerateBindAssetObjectPath("eye", MstAvatarTrait.Category.Eye, DisplayDirection.Front, PathDirection.Left, Traits.Option.LeftEye));
			return assetPath;
		}

		public BindAssetPath EyeRBindAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("eye", MstAvatarTrait.Category.Eye, Traits.Option.RightEye);
			assetPath.AddPartsPath ("m_0_eye_000_00_R", GenerateBindAssetObjectPath("eye", MstAvatarTrait.Category.Eye, DisplayDirection.Front, PathDirection.Right, Traits.Option.RightEye));
			return assetPath;
		}

		/// <summary>
		/// Eyebrow, like mouth below, has only a front display entry.
		/// </summary>
		public BindAssetPath EyebrowAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("eyebrow", MstAvatarTrait.Category.EyeBrow);
			assetPath.AddPartsPath ("m_0_eyebrow_000_00", GenerateBindAssetObjectPath("eyebrow", MstAvatarTrait.Category.EyeBrow, DisplayDirection.Front));
			return assetPath;
		}

		public BindAssetPath MouthAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("mouth", MstAvatarTrait.Category.Mouth);
			assetPath.AddPartsPath ("m_0_mouth_000_00", GenerateBindAssetObjectPath("mouth", MstAvatarTrait.Category.Mouth, DisplayDirection.Front));
			return assetPath;
		}

		/// <summary>
		/// The beard shares the hair color slot through its gene, and it has both front and back
		/// entries.
		/// </summary>
		public BindAssetPath BeardBindAssetPath() {
			var assetPath = new BindAssetPath ();
			assetPath.assetPath = GenerateBindAssetPath ("beard", MstAvatarTrait.Category.Beard);
			assetPath.AddPartsPath ("m_0_beard_000_00", GenerateBindAssetObjectPath("beard", MstAvatarTrait.Category.Beard, DisplayDirection.Front));
			assetPath.AddPartsPath ("m_1_beard_000_00", GenerateBindAssetObjectPath("beard", MstAvatarTrait.Category.Beard, DisplayDirection.Back));
			return assetPath;
		}

		/// <summary>
		/// Baby parts use fixed names; only the hair varies, taking the color file name of the
		/// front hair gene.
		/// </summary>
		public string BabyHairName(){
			var colorPath = parent.traits.FindByMstAvatarTraitCategory (MstAvatarTrait.Category.FrontHair).MstAvatarTraitColor.FileNameFormatResourcePath; 
			return "b_hair_000_" + colorPath + "_0_hair_F" ;
		}

		public string BabyMouthName(){
			return "b_mouth_000_00_0_mouth" ;
		}

		/// <summary>
		/// The baby tops differ by gender only, through the 00 or 01 segment, and the back version
		/// below changes the display digit to 1.
		/// </summary>
		public string BabyFrontCostumeName(){
			if (parent.IsMale) {
				return "b_costume_000_00_0_tops_C";
			} else {
				return "b_costume_000_01_0_tops_C";
			}
		}

		public string BabyBackCostumeName(){
			if (parent.IsMale) {
				return "b_costume_000_00_1_tops_C";
			} else {
				return "b_costume_000_01_1_tops_C";
			}
		}

		/// <summary>
		/// Adds part entries only for the pieces the master costume flags as present, so a costume
		/// with no flags yields just the asset path.
		/// </summary>
		public BindAssetPath CostumeBindAssetPath() {
			var assetPath = new BindAssetPath ();
			var mstCostume = parent.costume.MstCostume;
			assetPath.assetPath = GenerateCostumeBindAssetPath ();
			if (mstCostume.IsHat) {
				assetPath.AddPartsPath("m_0_hat_000_00", GenerateCostumeBindAAssetObjectPath("hat", DisplayDirection.Front));
				assetPath.AddPartsPath("m_1_hat_000_00", GenerateCostumeBindAAssetObjectPath("hat", DisplayDirection.Back));
			}
			if (mstCostume.IsGlass) {
				assetPath.AddPartsPath("m_0_glass_000_00", GenerateCostumeBindAAssetObjectPath("glass", DisplayDirection.Front));
				assetPath.AddPartsPath("m_1_glass_000_00", GenerateCostumeBindAAssetObjectPath("glass", DisplayDirection.Back));
			}
			if (mstCostume.IsTopsL) {
				assetPath.AddPartsPath("m_0_tops_000_00_L", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Front, PathDirection.Left));
				assetPath.AddPartsPath("m_1_tops_000_00_L", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Back, PathDirection.Left));
			}
			if (mstCostume.IsTopsR) {
				assetPath.AddPartsPath("m_0_tops_000_00_R", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Front, PathDirection.Right));
				assetPath.AddPartsPath("m_1_tops_000_00_R", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Back, PathDirection.Right));
			}
			if (mstCostume.IsTopsC) {
				assetPath.AddPartsPath("m_0_tops_000_00_C", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Front, PathDirection.Center));
				assetPath.AddPartsPath("m_1_tops_000_00_C", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Back, PathDirection.Center));
			}
			if (mstCostume.IsTopsB) {
				assetPath.AddPartsPath("m_0_tops_000_00_B", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Front, PathDirection.Back));
				assetPath.AddPartsPath("m_1_tops_000_00_B", GenerateCostumeBindAAssetObjectPath("tops", DisplayDirection.Back, PathDirection.Back));
			}
			if (mstCostume.IsBottomsL) {
				assetPath.AddPartsPath("m_0_btms_000_00_L", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Front, PathDirection.Left));
				assetPath.AddPartsPath("m_1_btms_000_00_L", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Back, PathDirection.Left));
			}
			if (mstCostume.IsBottomsR) {
				assetPath.AddPartsPath("m_0_btms_000_00_R", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Front, PathDirection.Right));
				assetPath.AddPartsPath("m_1_btms_000_00_R", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Back, PathDirection.Right));
			}
			if (mstCostume.IsBottomsC) {
				assetPath.AddPartsPath("m_0_btms_000_00_C", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Front, PathDirection.Center));
				assetPath.AddPartsPath("m_1_btms_000_00_C", GenerateCostumeBindAAssetObjectPath("btms", DisplayDirection.Back, PathDirection.Center));
			}
			if (mstCostume.IsSkirt) {
				assetPath.AddPartsPath("m_0_skirt_000_00", GenerateCostumeBindAAssetObjectPath("skirt", DisplayDirection.Front));
				assetPath.AddPartsPath("m_1_skirt_000_00", GenerateCostumeBindAAssetObjectPath("skirt", DisplayDirection.Back));
			}
			// The hood has front and back pieces for the front display but only a back piece for
			// the back display, which gives three entries instead of two.
			if (mstCostume.IsHood) {
				assetPath.AddPartsPath("m_0_hood_000_00_F", GenerateCostumeBindAAssetObjectPath("hood", DisplayDirection.Front, PathDirection.Front));
				assetPath.AddPartsPath("m_0_hood_000_00_B", GenerateCostumeBindAAssetObjectPath("hood", DisplayDirection.Front, PathDirection.Back));
				assetPath.AddPartsPath ("m_1_hood_000_00_B", GenerateCostumeBindAAssetObjectPath("hood", DisplayDirection.Back, PathDirection.Back));
			}
			return assetPath;
		}

		/// <summary>
		/// Builds AvatarTraits/&lt;g&gt;/costume/&lt;costume
		/// path&gt;/&lt;g&gt;_costume_&lt;image&gt;_&lt;color&gt;, where the color segment is the
		/// color's ResourcePath.
		/// </summary>
		private string GenerateCostumeBindAssetPath() {
			var builder = new System.Text.StringBuilder (); 
			builder.Append ("AvatarTraits");
			builder.Append ("/");
			builder.Append (GenderPrefix ());
			builder.Append ("/");
			builder.Append("costume");
			builder.Append ("/");
			builder.Append (parent.costume.MstCostume.ResourcePath);
			builder.Append ("/");
			builder.Append (GenderPrefix ());
			builder.Append ("_");
			builder.Append ("costume");
			builder.Append ("_");
			builder.Append (parent.costume.MstCostume.imagePath);
			// When the costume color has no image path, the fixed segment _0 is used instead.
			if (parent.costume.MstCostumeColor.imagePath != null) {
				builder.Append ("_");
				builder.Append(parent.costume.MstCostumeColor.ResourcePath);
			} else {
				builder.Append ("_0");
			}
			return builder.ToString ();
		}

		/// <summary>
		/// The same layout as the trait object names, with costume in place of the category, and
		/// with the display digit written directly. Center adds _C here, and None adds no suffix.
		/// </summary>
		private string GenerateCostumeBindAAssetObjectPath	(string partsName, DisplayDirection display = DisplayDirection.Front
			, PathDirection direction = PathDirection.None ) {
			var builder = new System.Text.StringBuilder ();
			builder.Append (GenderPrefix ());
			builder.Append ("_");
			builder.Append ("costume");
			builder.Append ("_");
			builder.Append (parent.costume.MstCostume.FileNameFormatResourcePath);
			builder.Append ("_");
			builder.Append (parent.costume.MstCostumeColor.FileNameFormatResourcePath);
			builder.Append ("_");
			if (display == DisplayDirection.Back) {
				builder.Append ("1");
			} else {
				builder.Append ("0");
			}
			builder.Append ("_");
			builder.Append (partsName);
			switch (direction) {
			case PathDirection.Left:
				builder.Append("_L");
				break;
			case PathDirection.Right:
				builder.Append ("_R");
				break;
			case PathDirection.Front:
				builder.Append ("_F");
				break;
			case PathDirection.Back:
				builder.Append ("_B");
				break;
			case PathDirection.Center:
				builder.Append ("_C");
				break;
			}
			return builder.ToString ();
		}

		/// <summary>
		/// Any gender other than Female maps to m.
		/// </summary>
		private string GenderPrefix() {
			return (parent.gender == Gender.Female ? "f" : "m");
		}
	}

	/// <summary>
	/// Two views of appearance must stay in sync: parent.trait, a flat id list indexed by Protocol,
	/// and the genes cache built from it. Update methods write to both, because the cache is built
	/// only once and is not rebuilt when the list changes.
	/// </summary>
	public class Traits{
        public AvatarModel parent;
		private List<Gene> genes = new List<Gene>();
		public enum Option{
			None,
			Body,
			RightEye,
			LeftEye
		}
		/// <summary>
		/// The order of these values is the index into parent.trait, from Face at 0 to HairColor at
		/// 11. The list must have at least 12 entries before Genes is first read.
		/// </summary>
		public enum Protocol{
			Face,
			Eye,
			Mouth,
			FrontHair,
			BackHair,
			EyeBrow,
			Beard,
			FaceColor,
			LeftEyeColor,
			RightEyeColor,
			MouthColor,
			HairColor
		}
        public Traits(AvatarModel avatarModel)
        {
			parent = avatarModel;
		}
		/// <summary>
		/// A gene pairs one trait id with one color id plus an option. Master records are looked up
		/// lazily by id and cached.
		/// </summary>
		public class Gene {
			public int mstAvatarTraitId;
			public int mstAvatarTraitColorId;
			public Option option;
			MstAvatarTrait _mstTrait;
			public MstAvatarTrait MstAvatarTrait {
				get{
					if (_mstTrait == null) {
						_mstTrait = MstAvatarTrait.FindByID (mstAvatarTraitId);
					}
					return _mstTrait;
				}
				// A non-null value also updates the stored id. Assigning null only clears the
				// cache, so the next read looks up the old id again.
				set {
					if (value != null) {
						this.mstAvatarTraitId = value.id;
					}
					_mstTrait = value;
				}
			}
			MstAvatarTraitColor _mstTraitColor;
			public MstAvatarTraitColor MstAvatarTraitColor {
				get{
					if (_mstTraitColor == null) {
						_mstTraitColor = MstAvatarTraitColor.FindByID (mstAvatarTraitColorId);
					}
					return _mstTraitColor;
				}
				set {
					if (value != null) {
						mstAvatarTraitColorId = value.id;
					}
					_mstTraitColor = value;
				}
			}
			/// <summary>
			/// Only ids are set here, so no master lookup happens until a Mst property is read.
			/// </summary>
			public static Gene Generate(int traitId, int colorId, Option option = Option.None) {
				var gene = new Gene ();
				gene.mstAvatarTraitId = traitId;
				gene.mstAvatarTraitColorId = colorId;
				gene.option = option;
				return gene;
			}
		}
		/// <summary>
		/// Built once, on the first read with an empty cache, as nine genes. There are two face
		/// genes (Body and None) sharing the face color, two eye genes with separate left and right
		/// colors, and a mouth gene. Front hair, back hair, eyebrow and beard all take HairColor.
		/// Later changes to parent.trait do not rebuild this list.
		/// </summary>
		public List<Gene> Genes {
			get {
				if (genes.Count>0) {
					return genes;
				}
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Face], parent.trait[(int)Protocol.FaceColor], Option.Body));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Face], parent.trait[(int)Protocol.FaceColor]));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Eye], parent.trait[(int)Protocol.LeftEyeColor], Option.LeftEye));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Eye], parent.trait[(int)Protocol.RightEyeColor], Option.RightEye));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Mouth], parent.trait[(int)Protocol.MouthColor]));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.FrontHair], parent.trait[(int)Protocol.HairColor]));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.BackHair], parent.trait[(int)Protocol.HairColor]));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.EyeBrow], parent.trait[(int)Protocol.HairColor]));
				genes.Add(Gene.Generate(parent.trait[(int)Protocol.Beard], parent.trait[(int)Protocol.HairColor]));
				return genes;
			}
		}
		/// <summary>
		/// Matches on the trait's category only, so the Face query returns both the Body and None
		/// genes, and the Eye query returns both eyes.
		/// </summary>
		public List<Gene> FindAllByTraitCategory(MstAvatarTrait.Category category) {
			return Genes.FindAll (g =>{
				return g.MstAvatarTrait.category == category;
			});
		}

		//カテゴリと色で探す
		public List<Gene> FindAllByTraitColorCategory(MstAvatarTrait.Category category, Option option = Option.None) {
			// Matches the color's category together with the exact option, so the Option.None Face
			// query skips the Body gene and an Eye query needs LeftEye or RightEye.
			return Genes.FindAll (g =>{
				return g.MstAvatarTraitColor.category == category && option == g.option;
			});
		}

		/// <summary>
		/// Returns the first gene in Genes order, or null when no gene has that category and
		/// option.
		/// </summary>
		public Gene FindByMstAvatarTraitCategory(MstAvatarTrait.Category category, Option option = Option.None) {
			return Genes.Find (g =>{
				return g.MstAvatarTrait.category == category && option == g.option;
			});
		}

		/// <summary>
		/// Compares trait ids only, ignoring color and option.
		/// </summary>
		public bool IsTraitExists(MstAvatarTrait trait) {
			return Genes.Exists (g => {
				return (g.mstAvatarTraitId == trait.id);
			});
		}

		/// <summary>
		/// Updates the color trait.
		/// カテゴリと色で探しているため、同系統の髪を選ぶ前提)
		/// </summary>
		/// <param name="color">Color.</param>
		/// <param name="option">Option.</param>
		public void UpdateColorTrait(MstAvatarTraitColor color, Option option = Option.None) {
			// Applies the color to every matching gene and records its id in parent.trait. For
			// Face the Body gene is added, because the Option.None query leaves it out. For Eye,
			// Option.None matches no gene, so nothing changes; pass LeftEye or RightEye. The id
			// update runs once per matching gene, always with the same result.
			var genesFindedByCategory = this.FindAllByTraitColorCategory (color.category, option);
            if(color.category == MstAvatarTrait.Category.Face)
            {
                var bodyGenesFindedByCategory = this.FindAllByTraitColorCategory(color.category, Option.Body);
                genesFindedByCategory.AddRange(bodyGenesFindedByCategory);
            }
			foreach (var traitGene in genesFindedByCategory) {
					traitGene.MstAvatarTraitColor = color;
					UpdateTraitIdsByColor (color, option);
			}
		}
		/// <summary>
		/// Maps the color to its Protocol slot. Eye writes the right-eye slot for any option other
		/// than LeftEye, and all hair-colored parts share HairColor.
		/// </summary>
		private void UpdateTraitIdsByColor(MstAvatarTraitColor color, Option option = Option.None) {
			switch (color.category) {
			case MstAvatarTrait.Category.Face:
				parent.trait [(int)Protocol.FaceColor] = color.id;
				break;
			case MstAvatarTrait.Category.Eye:
				if (option == Option.LeftEye) {
					parent.trait [(int)Protocol.LeftEyeColor] = color.id;
				} else {
					parent.trait [(int)Protocol.RightEyeColor] = color.id;
				}
				break;
			case MstAvatarTrait.Category.Mouth:
				parent.trait [(int)Protocol.MouthColor] = color.id;
				break;
			case MstAvatarTrait.Category.FrontHair:
			case MstAvatarTrait.Category.BackHair:
			case MstAvatarTrait.Category.EyeBrow:
			case MstAvatarTrait.Category.Beard:
				parent.trait [(int)Protocol.HairColor] = color.id;
				break;
			}
		}

		/// <summary>
		/// Any non-hair category always counts as different. For hair, the new trait is compared
		/// with what the earlier avatar wears, and set hairs are compared through their paired
		/// trait. For example, if before wears set back hair B and the new front hair's pair is B,
		/// the result is false.
		/// </summary>
		public bool IsDifferentPart(AvatarModel beforeAvatar, MstAvatarTrait newTrait){
			if (newTrait.category == MstAvatarTrait.Category.FrontHair ||
                newTrait.category == MstAvatarTrait.Category.BackHair) {
				var currentFrontHairGene = beforeAvatar.traits.FindByMstAvatarTraitCategory (MstAvatarTrait.Category.FrontHair);
				var currentBackHairGene = beforeAvatar.traits.FindByMstAvatarTraitCategory (MstAvatarTrait.Category.BackHair);
                if(currentBackHairGene.MstAvatarTrait.setHair){
					if(newTrait.category == MstAvatarTrait.Category.BackHair){
						return !(currentBackHairGene.mstAvatarTraitId == newTrait.id);
					}else{
						return !(currentBackHairGene.mstAvatarTraitId == newTrait.FindByOtherPairHairTrait.id);
					}
        		}else if(currentFrontHairGene.MstAvatarTrait.setHair){
					if(newTrait.category == MstAvatarTrait.Category.FrontHair){
						return !(currentFrontHairGene.mstAvatarTraitId == newTrait.id);
					}else{
						return !(currentFrontHairGene.mstAvatarTraitId == newTrait.FindByOtherPairHairTrait.id);
					}
				} else {
					if(newTrait.category == MstAvatarTrait.Category.FrontHair){
						return !(currentFrontHairGene.mstAvatarTraitId == newTrait.id);
					}else{
						return !(currentBackHairGene.mstAvatarTraitId == newTrait.id);
					}
				}
			} else {
				return true;
			}
		}
		
		/// <summary>
		/// Returns the trait to show for a category. For hair, the pair of a set hair is followed
		/// so both halves show the set. Other categories take the first gene of that category,
		/// which for Face is the Body gene; it holds the same trait as the None gene.
		/// </summary>
		public MstAvatarTrait VisualizeTrait(MstAvatarTrait.Category category){
			MstAvatarTrait trait;
            if (category == MstAvatarTrait.Category.FrontHair ||
                category == MstAvatarTrait.Category.BackHair) {
				var currentFrontHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.FrontHair);
				var currentBackHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.BackHair);
                if(currentBackHairGene.MstAvatarTrait.setHair){
					if(category == MstAvatarTrait.Category.FrontHair){
						return currentBackHairGene.MstAvatarTrait.FindByOtherPairHairTrait;
					}else{
						return currentBackHairGene.MstAvatarTrait;
					}
				}else if(currentFrontHairGene.MstAvatarTrait.setHair){
					if(category == MstAvatarTrait.Category.FrontHair){
						return currentFrontHairGene.MstAvatarTrait;
					}else{
						return currentFrontHairGene.MstAvatarTrait.FindByOtherPairHairTrait;
					}
				} else {
					if(category == MstAvatarTrait.Category.FrontHair){
						return currentFrontHairGene.MstAvatarTrait;
					}else{
						return currentBackHairGene.MstAvatarTrait;
					}
				}
			} else {
				trait = Genes.Find (g =>{
					return g.MstAvatarTrait.category == category;
				}).MstAvatarTrait;
			}
			return trait;
		}

		/// <summary>
		/// Applies a chosen trait to both parent.trait and the genes. mstAvatarTraitIds limits
		/// which master traits may be picked when a set hair is replaced by separate halves.
		/// </summary>
		public void UpdateTrait(AvatarModel beforeAvatar, MstAvatarTrait mstTrait, int[] mstAvatarTraitIds) {
			// 顔か目はすべての性別のが選べる、そのため、基本的に別れてる性別の処理を分けている
			if (mstTrait.category == MstAvatarTrait.Category.Eye || mstTrait.category == MstAvatarTrait.Category.Face) {
				var genesFindedByCategory = this.FindAllByTraitCategory(mstTrait.category);
				foreach (var traitGene in genesFindedByCategory) {
					UpdateTraitIdsByTrait (beforeAvatar, mstTrait, mstAvatarTraitIds);
					traitGene.MstAvatarTrait = mstTrait;
				}
            }else if(mstTrait.category == MstAvatarTrait.Category.FrontHair || mstTrait.category == MstAvatarTrait.Category.BackHair){
                // The ids are updated before any gene changes, because UpdateTraitIdsByTrait reads
                // the current genes' setHair flags. Reversing the order would make it see the new
                // state.
                UpdateTraitIdsByTrait(beforeAvatar, mstTrait, mstAvatarTraitIds);
                var currentFrontHairGene = FindByMstAvatarTraitCategory(MstAvatarTrait.Category.FrontHair);
                var currentBackHairGene = FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair);
				if (IsDifferentPart(beforeAvatar, mstTrait)) {
                    if (currentFrontHairGene.MstAvatarTrait.setHair ||
                        currentBackHairGene.MstAvatarTrait.setHair)
                    {
                        // Leaving a set hair for a non-set one: the chosen half takes the new
                        // trait. The other half gets the first master trait of its category that
                        // is not a set hair and is listed in mstAvatarTraitIds, so neither half
                        // keeps a piece of the old set.
                        if (!mstTrait.setHair)
                        {
                            if (mstTrait.category == MstAvatarTrait.Category.FrontHair)
                            {
                                currentFrontHairGene.MstAvatarTrait = mstTrait;
                                currentBackHairGene.MstAvatarTrait = Array.Find(Mst.Instance.mstAvatarTrait, trait => trait.category == currentBackHairGene.MstAvatarTrait.category && trait.setHair == mstTrait.setHair && Array.Exists(mstAvatarTraitIds, id => id == trait.id));
                            }else{
                                currentFrontHairGene.MstAvatarTrait = Array.Find(Mst.Instance.mstAvatarTrait, trait => trait.category == currentFrontHairGene.MstAvatarTrait.category && trait.setHair == mstTrait.setHair && Array.Exists(mstAvatarTraitIds, id => id == trait.id));
                                currentBackHairGene.MstAvatarTrait = mstTrait;
                            }
                            return;
                        }
                    }
                    // Choosing a set hair writes it to its own half and its paired trait to the
                    // other half. A plain change between non-set hairs touches only the chosen
                    // half.
                    if (mstTrait.setHair)
                    {
                        if (mstTrait.category == MstAvatarTrait.Category.FrontHair)
                        {
                            currentFrontHairGene.MstAvatarTrait = mstTrait;
                            currentBackHairGene.MstAvatarTrait = mstTrait.FindByOtherPairHairTrait;
                        }else{
                            currentFrontHairGene.MstAvatarTrait = mstTrait.FindByOtherPairHairTrait;
                            currentBackHairGene.MstAvatarTrait = mstTrait;
                        }
                    }else{
                        if (mstTrait.category == MstAvatarTrait.Category.FrontHair)
                        {
                            currentFrontHairGene.MstAvatarTrait = mstTrait;
                        }else{
                            currentBackHairGene.MstAvatarTrait = mstTrait;
                        }
                    }
				}else{
                    // When the choice matches what the earlier avatar already wears, both halves
                    // are restored from it, which undoes any earlier change to the pair.
                    currentFrontHairGene.MstAvatarTrait = beforeAvatar.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.FrontHair).MstAvatarTrait;
                    currentBackHairGene.MstAvatarTrait = beforeAvatar.traits.FindByMstAvatarTraitCategory(MstAvatarTrait.Category.BackHair).MstAvatarTrait;
				}
            }else{
                var currentTrait = FindByMstAvatarTraitCategory(mstTrait.category);
                UpdateTraitIdsByTrait(beforeAvatar, mstTrait, mstAvatarTraitIds);
                currentTrait.MstAvatarTrait = mstTrait;
            }
		}
		/// <summary>
		/// Writes the id slots for the chosen trait. Hair updates both slots together, using the
		/// same set-hair rules UpdateTrait applies to the genes, so the slots and the genes agree.
		/// </summary>
		private void UpdateTraitIdsByTrait(AvatarModel beforeAvatar, MstAvatarTrait newTrait, int[] mstAvatarTraitIds) {
			switch (newTrait.category) {
			case MstAvatarTrait.Category.Face:
				parent.trait [(int)Protocol.Face] = newTrait.id;
				break;
			case MstAvatarTrait.Category.Eye:
				parent.trait [(int)Protocol.Eye] = newTrait.id;
				break;
			case MstAvatarTrait.Category.Mouth:
				parent.trait [(int)Protocol.Mouth] = newTrait.id;
				break;
			case MstAvatarTrait.Category.FrontHair:
				if (IsDifferentPart (beforeAvatar, newTrait)) {
					var currentFrontHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.FrontHair);
					var currentBackHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.BackHair);
					// The current genes still hold the earlier state here, so this tests whether a
					// set hair is being replaced by a non-set one.
					if ((currentFrontHairGene.MstAvatarTrait.setHair || currentBackHairGene.MstAvatarTrait.setHair) && newTrait.setHair == false){
						var backHairTrait = Array.Find (Mst.Instance.mstAvatarTrait, trait => trait.category == MstAvatarTrait.Category.BackHair && trait.setHair == newTrait.setHair && Array.Exists (mstAvatarTraitIds, id => id == trait.id));
						parent.trait [(int)Protocol.BackHair] = backHairTrait.id;
					} else if (newTrait.setHair) {
						parent.trait [(int)Protocol.BackHair] = newTrait.FindByOtherPairHairTrait.id;
					}
					parent.trait [(int)Protocol.FrontHair] = newTrait.id;
				} else {
					parent.trait [(int)Protocol.BackHair] = beforeAvatar.trait [(int)Protocol.BackHair];
					parent.trait [(int)Protocol.FrontHair] = beforeAvatar.trait [(int)Protocol.FrontHair];
				}
				break;
			case MstAvatarTrait.Category.BackHair:
				if (IsDifferentPart (beforeAvatar, newTrait)) {
					var currentFrontHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.FrontHair);
					var currentBackHairGene = FindByMstAvatarTraitCategory (MstAvatarTrait.Category.BackHair);
					if ((currentFrontHairGene.MstAvatarTrait.setHair || currentBackHairGene.MstAvatarTrait.setHair) && newTrait.setHair == false){
						var frontHairTrait = Array.Find (Mst.Instance.mstAvatarTrait, trait => trait.category == MstAvatarTrait.Category.FrontHair && trait.setHair == newTrait.setHair && Array.Exists (mstAvatarTraitIds, id => id == trait.id));
						parent.trait [(int)Protocol.FrontHair] = frontHairTrait.id;
					} else if (newTrait.setHair) {
						parent.trait [(int)Protocol.FrontHair] = newTrait.FindByOtherPairHairTrait.id;
					}
					parent.trait [(int)Protocol.BackHair] = newTrait.id;
				} else {
					parent.trait [(int)Protocol.BackHair] = beforeAvatar.trait [(int)Protocol.BackHair];
					parent.trait [(int)Protocol.FrontHair] = beforeAvatar.trait [(int)Protocol.FrontHair];
				}
				break;
			case MstAvatarTrait.Category.EyeBrow:
				parent.trait [(int)Protocol.EyeBrow] = newTrait.id;
				break;
			case MstAvatarTrait.Category.Beard:
				parent.trait [(int)Protocol.Beard] = newTrait.id;
				break;
			}
		}

		/// <summary>
		/// Counts changed appearance slots and multiplies by CrystalCalculator.ManipulateTrait.
		/// Face, Eye, Mouth, EyeBrow, Beard, FaceColor, MouthColor and HairColor count one each
		/// when they differ from the earlier avatar. Eye colors and hair are handled separately
		/// below. For example, a changed face color and mouth plus both eyes recolored to one
		/// matching new color gives 3 times ManipulateTrait.
		/// </summary>
		public int DNAChangeSumCrystal (AvatarModel beforeAvatarModel) {
			int cystClite = 0; 
			var array = Enum.GetValues (typeof(Protocol));
			foreach (int value in array) {
				if (value == (int)Protocol.FrontHair || value == (int)Protocol.BackHair  || value == (int)Protocol.LeftEyeColor || value == (int)Protocol.RightEyeColor ) {
					continue;
				}
				if (beforeAvatarModel.trait [value] != parent.trait [value]) {
					cystClite++;
				}
			}
			// If both eyes now share one color and either changed, the recolor costs one.
			// Otherwise each changed eye color costs one, so two different new colors cost two.
			if (parent.trait [(int)Protocol.LeftEyeColor] == parent.trait [(int)Protocol.RightEyeColor]
				&& (beforeAvatarModel.trait [(int)Protocol.LeftEyeColor] != parent.trait [(int)Protocol.LeftEyeColor]
					|| beforeAvatarModel.trait [(int)Protocol.RightEyeColor] != parent.trait [(int)Protocol.RightEyeColor])){
				cystClite++;
			}else{
				if(beforeAvatarModel.trait [(int)Protocol.LeftEyeColor]!= parent.trait [(int)Protocol.LeftEyeColor]){
					cystClite++;
				}
				if(beforeAvatarModel.trait [(int)Protocol.RightEyeColor]!= parent.trait [(int)Protocol.RightEyeColor]){
					cystClite++;
				}
			}
			var currentFrontHairTrait = MstAvatarTrait.FindByID(parent.trait[(int)Protocol.FrontHair]);
			var currentbackHairTrait = MstAvatarTrait.FindByID(parent.trait[(int)Protocol.BackHair]);
			var beforFrontHairTrait = MstAvatarTrait.FindByID(beforeAvatarModel.trait[(int)Protocol.FrontHair]);
			var beforebackHairTrait = MstAvatarTrait.FindByID(beforeAvatarModel.trait[(int)Protocol.BackHair]);
			// When a set hair is involved before or after, the hair costs two only if both halves
			// count as different parts, and otherwise nothing. Without set hairs, each changed
			// half costs one.
			if (currentFrontHairTrait.setHair || currentbackHairTrait.setHair || beforFrontHairTrait.setHair || beforebackHairTrait.setHair ) {
				if (IsDifferentPart (beforeAvatarModel, currentFrontHairTrait) && IsDifferentPart (beforeAvatarModel, currentbackHairTrait)) {
					cystClite += 2;
				}
			} else {
				if (currentFrontHairTrait.id != beforFrontHairTrait.id) {
					cystClite++;
				}
				if (currentbackHairTrait.id != beforebackHairTrait.id) {
					cystClite++;
				}
			}
			return cystClite * CrystalCalculator.ManipulateTrait;
		}
		/// <summary>
		/// Walks every Protocol slot and skips those whose current value, looked up as a master
		/// trait, is not a different part from the earlier avatar. It returns true at the first
		/// remaining slot that differs.
		/// </summary>
		public bool IsDiffDNA (AvatarModel beforeAvatarModel) {
			var array = Enum.GetValues (typeof(Protocol));

			foreach (int value in array) {
				if (!IsDifferentPart (beforeAvatarModel, MstAvatarTrait.FindByID (parent.trait [value]))) {
					continue;
				}
				if (beforeAvatarModel.trait [value] != parent.trait [value]) {
					return true;
				}
			}
			return false;
		}

		// 現在の外見変更データがなにが変わったか比較して判別
		public bool IsChangedPart (AvatarModel beforeAvatarModel, MstAvatarTrait.Category category) {
			// With no earlier avatar everything counts as changed. Otherwise genes with the same
			// option are compared, and any change of trait id or color id in the category returns
			// true.
			if (beforeAvatarModel == null) {
				return true;
			}

			var genes = FindAllByTraitCategory (category);
			var oldGenes = beforeAvatarModel.traits.FindAllByTraitCategory(category);
			return genes.Exists (gene => {
				return oldGenes.Exists(oldGene => {
					return (gene.option == oldGene.option && (gene.mstAvatarTraitId != oldGene.mstAvatarTraitId || gene.mstAvatarTraitColorId != oldGene.mstAvatarTraitColorId));
				});
			});
		}
	}

	public Work work;
	/// <summary>
	/// count is the number of assigned work units. The three facility ids hold the most recent
	/// facilities, newest first, as shifted in by RenewalWorkHistory.
	/// </summary>
	public class Work {
		public int count;
		public int? firstMstFacilityId;
		public int? secondMstFacilityId;
		public int? thirdMstFacilityId;
		public Work(){}
	}

	/// <summary>
	/// Plain stat holder. The constants here are not used elsewhere in this class.
	/// </summary>
	public class Ability {
		public const int dropCharmPoint = 3;
		public const int lowerLimitCharm = 1;

		public int personality;
		public int intelligence;
		public int vitality;
		public int charm;
		public int favorite;

		/// <summary>
		/// A weighted sum taken from the facility's construction multipliers, for example vitality
		/// 40 times 1.5 plus intelligence 20 times 0.5 gives 70.
		/// </summary>
		public float ConstrucitonPower(MstFacility facility) {
			var construction = facility.Construction;
			return vitality * construction.vitalityMultiplier
						+ intelligence * construction.intelligenceMultiplier;
		}
		/// <summary>
		/// intelligence / workableAgeMin is integer division, done before the float divide. For
		/// example, intelligence 45 gives 4 / 10.0 = 0.4. WorkVelocity works the same way: (100 +
		/// 45) / 10 = 14, giving 1.4.
		/// </summary>
		public float WorkEfficiency{
			get {
				return intelligence / workableAgeMin / 10.0f;
			}
		}
		public float WorkVelocity{
			get {
				return (100 + intelligence) / workableAgeMin / 10.0f;
			}
		}
	}

	public class Costume {
		public int mstCostumeId;
		public int mstCostumeColorId;
		MstCostume mstCostume;
		public MstCostume MstCostume {
			get {
				if (mstCostume == null) {
					mstCostume = MstCostume.FindByID(mstCostumeId);
				}
				return mstCostume;
			}
			set { mstCostume = value; }
		}

		MstCostumeColor mstCostumeColor;
		public MstCostumeColor MstCostumeColor {
			get { 
				if (mstCostumeColor == null) {
					mstCostumeColor = MstCostumeColor.FindByID(mstCostumeColorId);
				}
				return mstCostumeColor;
			}
			set { mstCostumeColor = value; }
		}
	}

	/// <summary>
	/// Butlers never take work. Others get the remaining capacity, which is floored at 0 so a count
	/// above the maximum or a negative maximum returns 0.
	/// </summary>
	public int AvailableWorkload() {
		if (IsButler) {
			return 0;
		}
		int workload = MaxWorkload() - work.count;
		return Math.Max(workload, 0);
	}

	/// <summary>
	/// Vitality divided by workableAgeMin with integer division, except that any vitality from 1 to
	/// 9 still allows one unit. For example, 35 gives 3, 5 gives 1 and 0 gives 0.
	/// </summary>
	public int MaxWorkload() {
		if (ability.vitality > 0 && ability.vitality < workableAgeMin) {
			return 1;
		}
		return ability.vitality / workableAgeMin;
	}

	/// <summary>
	/// Stress is personality times the repeat rate for this facility, minus the skill for it, and
	/// 100 or more counts as bored. For example, personality 90 at a facility that was first and
	/// second in the history gives a rate of 1.6 and 144 before skill; a skill of 40 leaves 104,
	/// which is bored.
	/// </summary>
	public bool isBored(MstFacility mstFacility) {
		if (mstFacility == null) {
			return false;
		}
		float stressRate = 0;
		stressRate = ((float)ability.personality * FacilityWorkTypeCheck(mstFacility.id)) - this.skill.SkillFor (mstFacility);
		return stressRate >= 100;
	}

	public void AssignWork() {
		work.count += 1;
	}

	public void CompleteWork() {
		work.count = 0;
	}

	public bool IsWorking() {
		return (work.count != 0);
	}

	/// <summary>
	/// currentWork refers to the same object as this.work, so the shift must copy third from second
	/// before second is overwritten, and then second from first. A null work gets a fresh Work
	/// holding only the new facility.
	/// </summary>
	public void RenewalWorkHistory(int? facilityId) {
		var currentWork = this.work;
		if (currentWork != null) {
			this.work.thirdMstFacilityId = currentWork.secondMstFacilityId;
			this.work.secondMstFacilityId = currentWork.firstMstFacilityId;
			this.work.firstMstFacilityId = facilityId;
		} else {
			this.work = new Work();
			this.work.firstMstFacilityId = facilityId;
		}
	}

	/// <summary>
	/// Adds 1 for the newest history entry, 0.6 for the second and 0.4 for the third, so a facility
	/// in all three slots scores 2.0 and one in none scores 0.
	/// </summary>
	private float FacilityWorkTypeCheck(int facilityId){
		if (work == null) {
			return 0;
		}
		float workRate = 0;
		if(facilityId == work.firstMstFacilityId){
			workRate = workRate+1;
		}
		if(facilityId == work.secondMstFacilityId){
			workRate = workRate+0.6f;
		}
		if(facilityId == work.thirdMstFacilityId){
			workRate = workRate+0.4f;
		}
		return workRate;
	}

	public enum Relationship {
		Myself,
		Father,
		Mother,
		Spouse,
		Children,
		Siblings
	}

	/// <summary>
	/// Each property builds a new avatar on every read, so changes to a returned instance are not
	/// seen by later reads.
	/// </summary>
	public class Dummy
	{
	    /// <summary>
	    /// Dummy avatars share id -100 and are flagged by dummy and atlasName instead of a stored
	    /// record.
	    /// </summary>
	    static AvatarModel CreateDummyAvatar(string atlasName)
	    {
	        AvatarModel com = new AvatarModel();
	        com.dummy = true;
	        com.atlasName = atlasName;
	        com.id = -100;  //ダミー用idは-100で
	        return com;
	    }

	    /// <summary>
	    /// fixedAge keeps the age constant, and all four abilities at 0 give MaxWorkload 0, though
	    /// AvailableWorkload already returns 0 through IsButler.
	    /// </summary>
	    public static AvatarModel Butler{
			get {
				var com = CreateDummyAvatar("ButlerAtlas");
				// 名前
				com.name = "執事";
				// 性別
				com.gender = AvatarModel.Gender.Male;
				//年齢
				com.fixedAge = 99;
				//Npc
				com.npc = NPCAvatar.Butler;

				com.ability.vitality = 0;
				com.ability.intelligence = 0;
				com.ability.charm = 0;
				com.ability.personality = 0;

				//全技能　MＡＸレベル3
	            com.skill.CookingLevel = 3;
	            com.skill.FarmingLevel = 3;
	            com.skill.FishingLevel = 3;
	            com.skill.HuntingLevel = 3;
	            com.skill.MiningLevel = 3;
	            com.skill.SmithingLevel = 3;
	            com.skill.TailoringLevel = 3;
				return com;
			}
		}

		/// <summary>
		/// The maid has no skill levels set, so her skills stay at the Skill defaults.
		/// </summary>
		public static AvatarModel Maid{
			get {
				var com = CreateDummyAvatar("MaidAtlas");
				// 名前
				com.name = "メイド";
				// 性別
				com.gender = AvatarModel.Gender.Female;
				//年齢
				com.fixedAge = 18;
				//Npc
				com.npc = NPCAvatar.Maid;

				com.ability.vitality = 10;
				com.ability.intelligence = 10;
				com.ability.charm = 10;
				com.ability.personality = 10;

				return com;
			}
		}

		/// <summary>
		/// The teacher dummies differ only in abilities and in which two skills are set to level 3.
		/// </summary>
		public static AvatarModel PhysicalTeacher {
			get {
				var com = CreateDummyAvatar("PhysicalAtlas");
				// 名前
				com.name = "ごうだ";
				// 性別
				com.gender = AvatarModel.Gender.Male;
				//年齢
				com.fixedAge = 35;
				//Npc
				com.npc = NPCAvatar.PhysicalTeacher;
				com.ability.vitality = 80; 
				com.ability.intelligence = 30;
				com.ability.charm = 30;
				com.ability.personality = 60;

	            com.skill.FishingLevel = 3;
	            com.skill.HuntingLevel = 3;
				return com;
			}
		}

		public static AvatarModel CharmTeacher {
			get {
				var com = CreateDummyAvatar("CharmAtlas");
				// 名前
				com.name = "もてみ";
				// 性別
				com.gender = AvatarModel.Gender.Female;
				//年齢
				com.fixedAge = 29;
				//Npc
				com.npc = NPCAvatar.CharmTeacher;

				com.ability.vitality = 30;
				com.ability.intelligence = 30;
				com.ability.charm = 80;
				com.ability.personality = 90;

	            com.skill.CookingLevel = 3;
	            com.skill.TailoringLevel = 3;
				return com;
			}
		}

		public static AvatarModel BrainTeacher{
			get {
				var com = CreateDummyAvatar("BrainAtlas");
				// 名前
				com.name = "ちえこ";
				// 性別
				com.gender = AvatarModel.Gender.Female;
				//年齢
				com.fixedAge = 24;
				//Npc
				com.npc = NPCAvatar.BrainTeacher;

				com.ability.vitality = 30;
				com.ability.intelligence = 80;
				com.ability.charm = 30;
				com.ability.personality = 20;

	            com.skill.MiningLevel = 3;
	            com.skill.SmithingLevel = 3;
				return com;
			}
		}

	    /// <summary>
	    /// All abilities are 50 and every skill is level 1.
	    /// </summary>
	    public static AvatarModel AlmightyTeacher
	    {
	        get
	        {
	            var com = CreateDummyAvatar("AlmightyAtlas");
	            // 名前
	            com.name = "たまむし";
	            // 性別
	            com.gender = AvatarModel.Gender.Male;
	            //年齢
	            com.fixedAge = 30;
	            //Npc
	            com.npc = NPCAvatar.AlmightyTeacher;

	            com.ability.vitality = 50;
	            com.ability.intelligence = 50;
	            com.ability.charm = 50;
	            com.ability.personality = 50;

	            com.skill.CookingLevel = 1;
	            com.skill.FarmingLevel = 1;
	            com.skill.FishingLevel = 1;
	            com.skill.HuntingLevel = 1;
	            com.skill.MiningLevel = 1;
	            com.skill.SmithingLevel = 1;
	            com.skill.TailoringLevel = 1;
	            return com;
	        }
	    }
	    /// <summary>
	    /// Built without CreateDummyAvatar, so id stays null and dummy stays false, and he is
	    /// marked as head through isHead.
	    /// </summary>
	    public static AvatarModel Wataru
	    {
	        get
	        {  
	            var com = new AvatarModel(); 
				// 性別
	            com.gender = AvatarModel.Gender.Male;

	            // 名前
	            com.name = "わたる";

	            //年齢
	            com.fixedAge = 25;

	            // 村長かどうか 
	            com.isHead = true;

	            // Twelve ids, one per Protocol slot in enum order. A new Traits is created after
	            // the list is filled, so its genes are built from these ids on first use.
	            var itrait = new int[] { 1,21,41,94,136,61,171,1,8,8,18,35};
	            com.trait.AddRange(itrait);
	            com.traits = new AvatarModel.Traits(com);

	            com.costume = new AvatarModel.Costume();
	            com.costume.mstCostumeId = 18;
	            com.costume.mstCostumeColorId = 1;
	            return com;
	        }
	    }
	}
}
