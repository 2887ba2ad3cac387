// Stand-in for the Adjust SDK v3 (Adjust and com.adjust.sdk): it keeps its settings, sends nothing and never answers.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public static class AdjustUtil
    {
        public enum AdjustEnvironment { Production }

        public enum LogLevel { Warn }
    }

    public class ResponseData
    {
        public string trackerName;
    }
}

public static class Adjust
{
    public static string AppToken;
    public static Action<com.adjust.sdk.ResponseData> ResponseDelegate;

    public static void appDidLaunch(string appToken, com.adjust.sdk.AdjustUtil.AdjustEnvironment environment, com.adjust.sdk.AdjustUtil.LogLevel logLevel, bool eventBuffering)
    {
        AppToken = appToken;
    }

    // Kept but never called: no tracker answer comes without a server.
    public static void setResponseDelegate(Action<com.adjust.sdk.ResponseData> responseDelegate, string sceneName)
    {
        ResponseDelegate = responseDelegate;
    }

    public static void trackEvent(string eventToken, Dictionary<string, string> parameters)
    {
        // Analytics stand-in: nothing is sent.
    }

    public static void trackRevenue(double amountInCents)
    {
        // Analytics stand-in: nothing is sent.
    }
}
