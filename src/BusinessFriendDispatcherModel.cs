/*
 * Loads the list of friend dispatchers, each a player with a business request, and asks the server
 * to reshuffle that list. Both calls send an empty form, and Shuffle reports failures to
 * onConflict as the raw message.
 */
using System;
using System.Collections.Generic;

public class BusinessFriendDispatcherModel : BaseModel {
  public PlayerModel player;
    public BusinessRequestModel businessRequest;

    private static readonly string ApiPath = "/api/businesses/friend_dispatchers";

    public static void Index(Action<List<BusinessFriendDispatcherModel>> onSuccess) {
        var form = new UnityEngine.WWWForm();

        Net.HTTP.GetAndParse<List<BusinessFriendDispatcherModel>>(ApiPath, form, delegate(List<BusinessFriendDispatcherModel> models) {
            onSuccess(models);
        });
    }

    public static void Shuffle(Action<List<BusinessFriendDispatcherModel>> onSuccess, Action<string> onConflict) {
        var form = new UnityEngine.WWWForm();

        Net.HTTP.PostAndParse<List<BusinessFriendDispatcherModel>>(ApiPath + "/shuffle", form, delegate(List<BusinessFriendDispatcherModel> models) {
            onSuccess(models);
        }, delegate(string message) {
            onConflict(message);
        });
    }
}
