// Stand-in for the AppsFlyer analytics plug-in: it keeps the key and sends nothing.
public static class AppsFlyer
{
    public static string DevKey;
    public static int LaunchesTracked;

    public static void setAppsFlyerKey(string devKey)
    {
        DevKey = devKey;
    }

    public static void trackAppLaunch()
    {
        LaunchesTracked++;
    }
}
