/// <summary>
/// Shared enumerations for game state: family roles, avatar actions and animations, facilities,
/// items, friends, ranks, error codes and tutorial progress. Unless a value is pinned, members
/// count up from zero in declaration order. That makes default(T) the first member, and inserting
/// or reordering a member shifts every later value. Several enums end with a count member equal to
/// the number of members declared before it.
/// </summary>
public enum FamilyTreeRelationEnum
{
	Head,
	Spouse,
	Other
}

public enum ActionGroup
{
	EnterFacility,
	LeaveFacility,
	CanTap,
	Working,
	Unique,
	/// <summary>
	/// GroupCount is 5, the number of action groups declared above it.
	/// </summary>
	GroupCount
}

public enum ActionStatus
{
	Invalid,
	Wait,
	Walk,
	LeaveFacility,
	EnterFacility,
	WorkingFacility,
	WorkingFacility2,
	WorkingFacility3,
	Preasure,
	Sleep,
	Invisible,
	Totter,
	/// <summary>
	/// StatusCount is 12, one past Totter; Invalid takes 0, so an unset ActionStatus reads as
	/// Invalid.
	/// </summary>
	StatusCount
}

public enum AnimationStatus
{
	Idle,
	Walk,
	Totter,
	FacilityAction,
	FacilityAction2,
	FacilityAction3,
	Sleep,
	Happy,
	Tired,
	Hate,
	Skillful,
	Unskillful,
	/// <summary>
	/// StatusCount is 12, one past Unskillful at 11.
	/// </summary>
	StatusCount
}

public enum AvatarAnimationType
{
	FieldAnimation,
	CutinAnimation
}

public enum Category
{
	Normal,
	King
}

public enum CutinType
{
	/// <summary>
	/// Invalid is pinned at -1, so Marry starts at 0, UniversityFail is 12 and TypeCount is 13, the
	/// number of real cutin types.
	/// </summary>
	Invalid = -1,
	Marry,
	Marriage,
	Retire,
	Inheritance,
	RankUp,
	LevelUp,
	ProposeSuccess,
	ProposeFail,
	AdoptedChild,
	AssignOB,
	GetMvp,
	UniversityPass,
	UniversityFail,
	TypeCount
}

public enum ComStatus
{
	Invalid,
	GotoWalk,
	ReturnWalk,
	GotoSchool,
	ReturnSchool,
	LeaveMyHouse,
	EnterMyHouse,
	PlowField,
	VisitedNeighbor,
	Nursery,
	Construct,
	StockFarm,
	FeedMill,
	Manufacturer,
	Apparel,
	Amusement,
	EnterFacility,
	LeaveFacility,
	VisitedShopper,
	GoToShopping,
	ReturnShopping,
	GoToTutor,
	LeaveTutor,
	ReturnTutor,
	MaidWalk,
	GoToPraingBaby,
	WaitPraingBaby,
	ReturnPraingBaby,
	GotoTrain,
	EnterTrain,
	ReturnTrain,
	LeaveTrain,
	/// <summary>
	/// StatusCount is 32; Invalid takes 0, so default(ComStatus) is Invalid.
	/// </summary>
	StatusCount
}

public enum DisplayNumType
{
	None,
	Vitality,
	Intelligence
}

public enum ErrorHandlingCode
{
	ClientError = 100,
	/// <summary>
	/// Unpinned codes follow the last explicit value: ManifestLoadError through
	/// AssetBundleParseError run 201 to 204.
	/// </summary>
	NetWorkTimeout = 200,
	ManifestLoadError,
	ManifestParseError,
	AssetBundleLoadError,
	AssetBundleParseError,
	ServerError = 300,
	/// <summary>
	/// After ServerError at 300, ServerResponseConflict is 301 and ServerMethodNotAllowed is 302.
	/// </summary>
	ServerResponseConflict,
	ServerMethodNotAllowed
}

public enum FacilityCategory
{
	/// <summary>
	/// Values run from 0 (Board) to 59 (SoupFactory); since CategorizedFacility stores this enum, a
	/// stored number keeps meaning only while this order holds.
	/// </summary>
	Board,
	Post,
	Church,
	Nursery,
	TradeShip,
	House,
	CostumeCabin,
	Barn,
	Silo,
	Kiosk,
	Field,
	Poultry,
	Pasture,
	Sheepfold,
	Stable,
	Mountain,
	Sea,
	Mine,
	FeedMill,
	Bakery,
	Blacksmith,
	Dairy,
	SugarMill,
	BbqGrill,
	Smelter,
	Oven,
	RiceCooker,
	SauceMaker,
	JamMaker,
	Juicer,
	PopcornMaker,
	IceCreammaker,
	Confectionary,
	Brewery,
	AppleTree,
	SilkTree,
	OliveTree,
	RubberTree,
	RasberryTree,
	CherryTree,
	CottonTree,
	MangoTree,
	LemonTree,
	BananaTree,
	KakaoTree,
	PlumTree,
	Workshop,
	Weed,
	Stone,
	Tree,
	School,
	Decoration,
	Road,
	ShoppingCart,
	Flower,
	SmokedFactory,
	GrapeTree,
	CoffeeTree,
	CakeFactory,
	SoupFactory
}

public enum FieldMessageType
{
	NoSpace,
	NotFreeAnyone,
	OutOfRangeError,
	FullCowError,
	NotHungryCow,
	NotHoldCow,
	NotAvatarPhysicalStrength,
	BarnOverCapacity,
	NobodyHasUnmarried
}

public enum FriendCategory
{
	Real,
	Game,
	Bookmark,
	Facebook
}

public enum FriendListTabType
{
	Friend,
	FriendSent,
	FriendReceived,
	Tugutomo,
	Relative,
	Bookmark,
	Other,
	Block
}

public enum ItemCategory
{
	Material,
	Expansive,
	Land,
	Tool,
	CostumePattern,
	Crystal,
	DreamboatRing,
	AttractiveRing,
	PleasingRing,
	UnsavoryRing,
	/// <summary>
	/// From here each stat has a Common, Male, Female triple in that order, from VitalityCommon at
	/// 10 to TailoringFemale at 42.
	/// </summary>
	VitalityCommon,
	VitalityMale,
	VitalityFemale,
	IntelligenceCommon,
	IntelligenceMale,
	IntelligenceFemale,
	CharmCommon,
	CharmMale,
	CharmFemale,
	PersonalityCommon,
	PersonalityMale,
	PersonalityFemale,
	FarmingCommon,
	FarmingMale,
	FarmingFemale,
	FishingCommon,
	FishingMale,
	FishingFemale,
	HuntingCommon,
	HuntingMale,
	HuntingFemale,
	MiningCommon,
	MiningMale,
	MiningFemale,
	SmithingCommon,
	SmithingMale,
	SmithingFemale,
	CookingCommon,
	CookingMale,
	CookingFemale,
	TailoringCommon,
	TailoringMale,
	TailoringFemale
}

public enum ItemStoreType
{
	InBarn,
	InSilo,
	InCostumeCabin,
	Hidden,
	InEvtCostumeCabin,
	InApparelWorkshop
}

public enum KioskSellStyle
{
	Sellable,
	Disposable,
	Hidden
}

public enum LoginBonusRewardCategory
{
	Money,
	Crystal,
	Item,
	Facility,
	Costume
}

public enum LoginBonusType
{
	NormalLoginBonus,
	SpecialLoginBonus
}

public enum MstTutorCategory
{
	Vitality,
	Intelligence,
	Charm,
	Tamamushi
}

public enum NPCAvatar
{
	Other,
	Butler,
	Maid,
	PhysicalTeacher,
	CharmTeacher,
	BrainTeacher,
	AlmightyTeacher
}

public enum ObstacleCategory
{
	BroadleafTree,
	ConiferousTree,
	Stone,
	Weed
}

public enum ObstacleDirection
{
	Front,
	Back
}

public enum RankCategory
{
	Under,
	Lower,
	Middle,
	Upper,
	Rich,
	Viscount,
	Royal,
	King,
	/// <summary>
	/// CategoryNum is set to 6, the same value as Royal, so the two compare equal; King stays at 7.
	/// </summary>
	CategoryNum = 6
}

public enum SeType
{
	Normal,
	Silence
}

public enum ShopCategory
{
	Invisible,
	Farm,
	Manufacturer,
	Animal,
	Tree,
	Decoration
}

public enum TerritoryTileType
{
	/// <summary>
	/// INVALID is 0, so an unassigned TerritoryTileType reads as INVALID.
	/// </summary>
	INVALID,
	PLAIN,
	RIVER,
	ROAD
}

public enum UserTutorialStatus
{
	Prologue = 0,
	/// <summary>
	/// Steps rise by 100 each, leaving gaps between consecutive values.
	/// </summary>
	AvatarCreate = 100,
	Seed1 = 200,
	Seed2 = 300,
	Seed3 = 400,
	Seed4 = 500,
	Collect1 = 600,
	Collect2 = 700,
	Collect3 = 800,
	Collect4 = 900,
	BuyChicken = 1000,
	FeedChicken = 1100,
	CollectEgg = 1200,
	BuyBakery = 1300,
	BuildBakery = 1400,
	ActivateBakery = 1500,
	CookBread = 1600,
	CollectBread = 1700,
	CompleteOrder = 1800,
	ReceiveOrder = 1900,
	BuyFeedMill = 2000,
	BuildFeedMill = 2100,
	Marriage = 2200,
	Proposal = 2300,
	Church = 2400,
	/// <summary>
	/// Done is 999999, above every step, so it orders last in numeric comparisons.
	/// </summary>
	Done = 999999
}
