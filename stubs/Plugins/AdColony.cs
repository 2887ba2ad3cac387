// Stand-in for the AdColony video ad plug-in: configuring works, but no video is ever available.
using UnityEngine;

public static class AdColony
{
    public static string AppId;
    public static string[] ZoneIds = new string[0];

    public static void Configure(string appVersion, string appId, params string[] zoneIds)
    {
        AppId = appId;
        ZoneIds = zoneIds;
    }

    public static bool IsVideoAvailable(string zoneId)
    {
        return false;
    }

    public static bool ShowVideoAd(string zoneId)
    {
        Debug.Log("AdColony: no video for zone " + zoneId);
        return false;
    }
}
