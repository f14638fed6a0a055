/*
 * Represents a friend who helped on a business request, with a trophy level and a reward the
 * player can claim. Receive reports the claim to the server and returns the reward points.
 */
using System;
using UnityEngine;

public class BusinessRequestHelperModel : BaseModel
{
    public struct Point {
        public int money;
        public int rankPoint;
        public int expPoint;
        public int businessPoint;
        public int gainedFriendSupportPoint;
        public int resultFriendSupportPoint;
    }
    public enum Trophy
    {
        Nothing = 0,
        Silver = 1,
        Gold = 2
    }

    public int friendBusinessRequestId;
    public int userId;
    public string userName;
    public Trophy trophy;
    public AvatarModel avatar;
    public bool received;
    public bool obFlg;

    static readonly string ApiPath = "/api/businesses/mvps";

    public AvatarModel Avatar {
        get {
            // Falls back to a dummy butler avatar so callers never get null.
            if (avatar != null) {
                return avatar;
            }
            return AvatarModel.Dummy.Butler;
        }
    }

    public void Receive(Action<Point> onSuccess) {
        // The flag is set before the request is sent and stays set whatever the server returns.
        // The helper id goes both in the path and in the form.
        received = true;
        var formData = new WWWForm();
        formData.AddField("helper_id", id.ToString());
        Net.HTTP.PatchAndParse<Point>(string.Format("{0}/{1}/receive", ApiPath, id), formData, (point) => {
            onSuccess(point);
        });
    }
}
