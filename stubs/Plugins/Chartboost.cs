// Stand-in for the Chartboost SDK: settings are kept, but no interstitial is ever cached or shown.
using UnityEngine;

namespace ChartboostSDK
{
    public class CBSettings
    {
        private static CBSettings s_instance;

        public string androidAppId;
        public string androidAppSecret;

        public static CBSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new CBSettings();
                }
                return s_instance;
            }
        }
    }

    public class CBLocation
    {
        private readonly string m_name;

        private CBLocation(string name)
        {
            m_name = name;
        }

        public static CBLocation locationFromName(string name)
        {
            return new CBLocation(name);
        }

        public override string ToString()
        {
            return m_name;
        }
    }

    public static class Chartboost
    {
        public static void cacheInterstitial(CBLocation location)
        {
            // No ad network here: nothing is ever cached.
        }

        public static bool hasInterstitial(CBLocation location)
        {
            // Nothing is ever cached, so nothing is ever ready.
            return false;
        }

        public static void showInterstitial(CBLocation location)
        {
            Debug.Log("Chartboost: no interstitial for " + location);
        }
    }
}
