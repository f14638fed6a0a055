public class PlayerModel : BaseModel
{
    public string nickname;
    public GameTime lastAccessedAt;
    public PlayerStatus status;
    public int headAvatarId;
    public AvatarModel thumbnail;
    public FriendRequestModel friendRequest;
    private bool _isFriend;

    public PlayerModel() { }

    /// <summary>
    /// Copies only id, nickname, level, rank and the friend flag; all other fields keep their
    /// defaults.
    /// </summary>
    public PlayerModel(UserModel user)
    {
        this.id = user.id;
        this.nickname = user.nickname;
        this.status.level = user.status.level;
        this.status.mstRankId = user.status.mstRankId;
        this._isFriend = user.relationship.IsFriend;
    }

    public string Nickname
    {
        get
        {
            // Appends the localized "User.NickName" text to the name. Read the nickname field for
            // the bare name.
            return nickname + Localization.Get("User.NickName");
        }
    }

    public MstRank MstRank
    {
        get { return MstRank.FindByID(status.mstRankId); }
    }

    public bool IsFriend
    {
        get { return _isFriend; }
        set {  _isFriend = value; }
    }

    /// <summary>
    /// GET on NeighborModel.ApiPath plus "/" plus userId. onSuccess must be non-null.
    /// </summary>
    public static void Show(int userId, System.Action<PlayerModel> onSuccess)
    {
        Net.HTTP.GetAndParse<PlayerModel>(
            NeighborModel.ApiPath + "/" + userId,
            new UnityEngine.WWWForm(),
            (model) => onSuccess(model));
    }
}
