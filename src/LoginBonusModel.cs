/*
 * Holds the player's login bonus progress and receives today's bonus from the server. Index wraps
 * the GET in a UniRx observable that emits one array and then completes. Receive posts to the
 * receive route and parses a Reward, which also lists granted facilities and costumes. Both types
 * judge "unreceived today" by comparing receivedAt with the start of the current day.
 */
using UniRx;

public class LoginBonusModel : BaseModel
{
    private const string ApiPath = "/api/login_bonus";

	public int currentDay;
	public LoginBonusType loginBonusType;
	public int? loginBonusId;
	public GameTime receivedAt;

	public bool IsSpecial { get { return this.loginBonusType == LoginBonusType.SpecialLoginBonus; } }
	/// <summary>
	/// True when the last receipt came before today began, e.g. yesterday at 23:00.
	/// </summary>
	public bool IsUnreceivedToday { get { return this.receivedAt < GameTimeHelper.BeginningOfDay(); } }

	/// <summary>
	/// Carries the model's status fields plus the facilities and costumes returned by Receive.
	/// </summary>
	public struct Reward {
		public int currentDay;
		public LoginBonusType loginBonusType;
		public int? loginBonusId;
		public GameTime receivedAt;
		public FacilityModel[] facilities;
		public CostumeModel[] costumes;

		public bool IsSpecial { get { return this.loginBonusType == LoginBonusType.SpecialLoginBonus; } }
		public bool IsUnreceivedToday { get { return this.receivedAt < GameTimeHelper.BeginningOfDay(); } }
	}

    /// <summary>
    /// Copies the four status fields only; facilities and costumes stay null in the result.
    /// </summary>
    public Reward ConvartModelToLoginBonusReward()
    {
        var loginBonusReward = new Reward();
        loginBonusReward.currentDay = this.currentDay;
        loginBonusReward.loginBonusType = this.loginBonusType;
        loginBonusReward.loginBonusId = this.loginBonusId;
        loginBonusReward.receivedAt = this.receivedAt;
        return loginBonusReward;
    }

    public static IObservable<LoginBonusModel[]> Index()
    {
        // The GET is sent on each subscription, and OnError is never raised from here.
        return Observable.Create<LoginBonusModel[]>(
            observer =>
            {
                System.Action<LoginBonusModel[]> handler = (LoginBonusModel[] models) =>
                {
                    observer.OnNext(models);
                    observer.OnCompleted();
                };
                Net.HTTP.GetAndParse<LoginBonusModel[]>
                (
                    ApiPath,
                    null,
                    handler
                );
                // The returned disposable does nothing, so unsubscribing does not stop a request
                // already sent.
                return Disposable.Empty;
            }
        );
    }

	public static void Receive (System.Action<Reward> onSuccess) {
	 	// onSuccess is called without a null check, so it must be non-null.
	 	System.Action<Reward> handler = (Reward r) => { onSuccess(r); };
	 	Net.HTTP.PostAndParse<Reward>(ApiPath + "/receive", null, handler);
	}
}
