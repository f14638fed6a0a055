/*
 * Holds every master data table in one static instance. Load replaces or reuses that instance and
 * reports readiness through IsReady. The lookup helpers of the Mst* classes search the arrays of
 * Mst.Instance, so they depend on a completed Load. On a 304 response with an instance already
 * loaded, the old data is reused. Otherwise the body is stream-deserialized into a new instance,
 * and its tutor table is then rebuilt locally.
 */
using ZaldeTia;

public class Mst :BaseModel
{
	private static Mst mst =null;
	public static Mst Instance {
		get {
			return mst;
		}
	}

	private static bool isReady = false;
	public static bool IsReady {
		get {
			return isReady;
		}
	}

	public MstConfig mstConfig;
	public MstItem[] mstItem;
	public MstItemRecipe[] mstItemRecipe;
	public MstFacility[] mstFacility;
	public MstShop[] mstShop;
	public MstAvatarTrait[] mstAvatarTrait;
	public MstAvatarTraitColor[] mstAvatarTraitColor;
	public MstRank[] mstRank;
	public MstRankupActivation[] mstRankupActivation;
	public MstRankupReward[] mstRankupReward;
	public MstLevel[] mstLevel;
	public MstLevelupActivation[] mstLevelupActivation;
	public MstLevelupReward[] mstLevelupReward;
	public MstCostume[] mstCostume;
	public MstCostumeColor[] mstCostumeColor;
	public MstFacilityExpansion[] mstFacilityExpansion;
	public MstFacilityExpansionIngredient[] mstFacilityExpansionIngredient;
	public MstFacilityDrop[] mstFacilityDrop;
	public MstFacilityConstruction[] mstFacilityConstruction;
	public MstObstacle[] mstObstacle;
	public MstObstacleDrop[] mstObstacleDrop;
	public MstUntappedLand[] mstUntappedLand;
    public MstUntappedLandSetting mstUntappedLandSetting;
	public MstSkillCurriculum[] mstSkillCurriculum;
	public MstSkillPoint[] mstSkillPoint;
	public MstInAppProduct[] mstInAppProduct;
	public MstAchievement[] mstAchievement;
	public MstProposalRejectMessage[] mstProposalRejectMessage;
	public MstShoppingCart mstShoppingCart;
	public MstProduct[] mstProduct;
	public MstTutor[] mstTutor;
	public MstPrincessOrderSetting princessOrderSetting;
	public MstLoginBonusReward[] mstLoginBonusReward;

	private static readonly string ResourcePath = "/api/master_data";

	public static void Load(System.Action<Mst> onSuccess = null,
		System.Action onError  = null)
	{
		// Cleared before the request, and nothing in this method sets it again when the request
		// fails.
		isReady = false;
        System.Action<ZaldeTia.HTTP> handler = delegate(ZaldeTia.HTTP http)
		{
			// Reuse needs an existing instance; a 304 received while mst is null falls through to
			// deserialization.
			if (http.response.StatusCode == HTTP.StatusCode.NotModified && mst != null) {
				isReady = true;
				if ( onSuccess != null )
				{
					onSuccess(mst);
				}
			} else {
				JsonStreamDeserializer.Deserialize<Mst>(http, (model)=>
				{
                    mst = model;
                    // The tutor table is built locally by MstTutor.Generate, replacing whatever
                    // the deserializer filled in.
                    mst.mstTutor = MstTutor.Generate();
					isReady = true;
					if ( onSuccess != null )
					{
						onSuccess(mst);
					}
				}, false);
			}
		};
		Net.HTTP.Get
		(
			ResourcePath,
			null,
			handler,
            null,
            null,
            (http) =>
            {
                // Get master data need more time
                http.request.Timeout = System.TimeSpan.FromSeconds(30);
                return true;
            }
		);
	}
}
