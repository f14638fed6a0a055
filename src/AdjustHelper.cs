/*
 * Sends analytics events to the Adjust SDK by event token, optionally attaching the given integer
 * amount as revenue in yen.
 */
using UnityEngine;
using com.adjust.sdk;

public class AdjustHelper {
    public static void TrackEvent (string id)
    {
        AdjustEvent adjustEvent = new AdjustEvent (id);
        Adjust.trackEvent (adjustEvent);
    }

    public static void TrackEventWithPrice (string id, int price)
    {
        AdjustEvent adjustEvent = new AdjustEvent (id);
        adjustEvent.setRevenue (price, "JPY");
        Adjust.trackEvent (adjustEvent);
    }
}
