/*
 * Loads the user, avatars, facilities, items, costumes and proposals in a single POST to the
 * modernize route and hands the parsed bundle to onSuccess, or calls onError on failure.
 */
using System.Collections.Generic;

public class ModernizeModel
{
    public UserModel user;
    public AvatarCollection avatars;
    public FacilityCollection facilities;
    public ItemCollection items;
    public CostumeCollection costumes;
    public List<ProposalModel> proposals;

    public static void Load(System.Action<ModernizeModel> onSuccess, System.Action onError = null)
    {
        System.Action<ModernizeModel> handler = (modernizeModel) =>
        {
            // onSuccess is called without a null check, so it must be non-null.
            onSuccess(modernizeModel);
        };
        Net.HTTP.PostAndParse<ModernizeModel>
        (
            "/api/user/modernize",
            null,
            handler,
            null,
            (http) =>
            {
                if (onError != null) onError();
                return true;
            }
        );
    }
}
