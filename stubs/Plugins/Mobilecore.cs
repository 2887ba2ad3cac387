// Stand-in for the Mobilecore ad plug-in (namespace UnityAndroid): no stickee or interstitial is ever ready.
using UnityEngine;

namespace UnityAndroid
{
    public class MobilecoreUserProperties
    {
        public int MinAge;
        public int MaxAge;

        public void setAgeRange(int minAge, int maxAge)
        {
            MinAge = minAge;
            MaxAge = maxAge;
        }
    }

    public class MobilecoreAndroid
    {
        public readonly string DevHash;
        public int StickeezPosition;

        public MobilecoreAndroid(string devHash, int logType, GameObject listener, MobilecoreUserProperties userProperties, string[] adUnits)
        {
            DevHash = devHash;
        }

        public bool IsStickeeReady()
        {
            return false;
        }

        public void SetStickeezPosition(int position)
        {
            StickeezPosition = position;
        }

        public void ShowStickee()
        {
            Debug.Log("Mobilecore: no stickee to show");
        }

        public void HideStickee()
        {
            // Never shown, so nothing to hide.
        }

        public bool IsStickeeShowing()
        {
            return false;
        }

        public bool isInterstitialReady()
        {
            return false;
        }

        public void ShowInterstitial()
        {
            Debug.Log("Mobilecore: no interstitial to show");
        }
    }
}
