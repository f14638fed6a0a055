/// <summary>
/// Lists, adds and removes blocked users at /api/proposal_block_users. Index sends the page number
/// and passes on the user array and the total from the page data. Block POSTs user_id and UnBlock
/// DELETEs it. Every callback is invoked without a null check, so callers must pass one.
/// </summary>
public class ProposalBlockUserModel : BaseModel
{
    private static readonly string ResourcePath = "/api/proposal_block_users";

    public static void Index(int page, System.Action<FriendModel[], int> onSuccess)
    {
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("page", page.ToString());
        Net.HTTP.GetAndParse<FriendModel.PagerFriendModel>(
            ResourcePath,
            form,
            (model) => { onSuccess(model.user, model.page.total); });
    }

    public static void Block(int userId, System.Action onSuccess)
    {
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("user_id", userId);

        Net.HTTP.Post(
            ResourcePath,
            form,
            (http) => onSuccess());
    }

    public static void UnBlock(int userId, System.Action onSuccess)
    {
        UnityEngine.WWWForm form = new UnityEngine.WWWForm();
        form.AddField("user_id", userId);

        Net.HTTP.Delete(
            ResourcePath,
            form,
            (http) => onSuccess());
    }
}
