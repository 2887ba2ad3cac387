// Stand-in for the 9Apps ad SDK (AdSdk, SDKUnityCore, SDKUnityProtocolKeys): it keeps its settings and shows nothing.

public static class SDKUnityProtocolKeys
{
    public const string APP_ID = "appId";
    public const string PRI_KEY = "priKey";
    public const string PUB_KEY = "pubKey";
}

public static class SDKUnityCore
{
    public static string Config;

    public static void init(string jsonConfig)
    {
        Config = jsonConfig;
    }
}

public static class AdSdk
{
    public static bool Started;
    public static bool ActivityRunning;
    public static int LocationQuantity;
    public static bool TimeChestAnimation;
    public static bool ShowAppList;

    public static void start()
    {
        Started = true;
    }

    public static void activityStart()
    {
        ActivityRunning = true;
    }

    public static void activityStop()
    {
        ActivityRunning = false;
    }

    public static void setLocationQuantity(int quantity)
    {
        LocationQuantity = quantity;
    }

    public static void setTimeChestAnimation(bool on)
    {
        TimeChestAnimation = on;
    }

    public static void setShowAppList(bool show)
    {
        ShowAppList = show;
    }
}
