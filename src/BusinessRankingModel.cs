/*
 * Fetches pages of business rankings from the server. Both methods build the same optional form
 * fields and differ only in endpoint: point ranking versus friend support ranking.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BusinessRankingModel : BaseModel
{
    /// <summary>
    /// One page of results, with the total page count in max and the returned page number in
    /// current.
    /// </summary>
    public struct Page {
        public int max;
        public int current;
        public List<BusinessRankingModel> rankings;
    }

    public int point;
    public int rankNum;
    public PlayerModel player;

    public static void PointRanking(int? page, int? userId, Action<Page> onSuccess, Action<string> onConflict) {
        var formData = new WWWForm();
        // Omitted arguments leave the field out of the form, so the server's defaults apply.
        if (page != null) {
            formData.AddField("page", page.Value);
        }
        if (userId != null) {
            formData.AddField("user_id", userId.Value);
        }
        Net.HTTP.GetAndParse<Page>("/api/businesses/ranking", formData, (pg) => {
            onSuccess(pg);
        }, (message) => {
            onConflict(message);
        });
    }

    public static void SupportRanking(int? page, int? userId, Action<Page> onSuccess, Action<string> onConflict) {
        var formData = new WWWForm();
        if (page != null) {
            formData.AddField("page", page.Value);
        }
        if (userId != null) {
            formData.AddField("user_id", userId.Value);
        }
        Net.HTTP.GetAndParse<Page>("/api/businesses/friend_support_ranking", formData, (pg) => {
            onSuccess(pg);
        }, (message) => {
            onConflict(message);
        });
    }
}
