// Stand-in for the AdBuddiz ad plug-in: no ad is ever ready, so ShowAd shows nothing.
using UnityEngine;

public static class AdBuddizBinding
{
    public static string PublisherKey;

    public static void SetAndroidPublisherKey(string publisherKey)
    {
        PublisherKey = publisherKey;
    }

    public static void CacheAds()
    {
        // No ad network here: nothing is ever cached.
    }

    public static bool IsReadyToShowAd()
    {
        return false;
    }

    public static void ShowAd()
    {
        Debug.Log("AdBuddiz: no ad to show");
    }
}
