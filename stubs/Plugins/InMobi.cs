// Stand-in for the InMobi ad plug-in (Prime31 style): no interstitial ever loads, and its events are never raised.
using System;
using System.Collections.Generic;

public enum InMobiLogLevel { Debug }

public enum IMErrorCode { NO_FILL }

public static class InMobiAndroid
{
    public static string AppId;
    public static InMobiLogLevel LogLevel;

    public static void init(string appId, Dictionary<string, string> parameters)
    {
        AppId = appId;
    }

    public static void loadInterstitial(string appId)
    {
        // No ad network here: the interstitial never loads.
    }

    public static string getInterstitialState()
    {
        return "INIT";
    }

    public static void showInterstitial()
    {
        UnityEngine.Debug.Log("InMobi: no interstitial to show");
    }

    public static void setLogLevel(InMobiLogLevel level)
    {
        LogLevel = level;
    }
}

public static class InMobiAndroidManager
{
    public static event Action<IMErrorCode> onInterstitialFailedEvent;
    public static event Action onInterstitialLoadedEvent;
}
