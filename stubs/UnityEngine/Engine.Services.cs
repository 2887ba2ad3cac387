// Stand-in for Unity's UnityEngine: host API of the services (resources, prefabs, social, sound and vibration records).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static string ResourcesPath;
        public static Dictionary<string, long> ReportedScores = new Dictionary<string, long>();
        public static Dictionary<string, double> ReportedProgress = new Dictionary<string, double>();
        public static List<string> SocialUIShown = new List<string>();
        public static List<string> SoundsPlayed = new List<string>();
        public static int Vibrations;

        static Dictionary<string, Func<GameObject>> s_prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            s_prefabBuilders[path] = build;
            s_prefabs.Remove(path);
        }

        internal static GameObject LoadPrefab(string path)
        {
            GameObject prefab;
            if (s_prefabs.TryGetValue(path, out prefab) && prefab != null)
                return prefab;
            Func<GameObject> build;
            if (!s_prefabBuilders.TryGetValue(path, out build))
                return null;
            prefab = BuildAsset(build);
            prefab.name = System.IO.Path.GetFileName(path);
            s_prefabs[path] = prefab;
            return prefab;
        }

        public static void ResetServices()
        {
            PlayerPrefs.DropCache();
            Resources.DropCache();
            s_prefabBuilders.Clear();
            s_prefabs.Clear();
            Social.SignOut();
            ReportedScores.Clear();
            ReportedProgress.Clear();
            SocialUIShown.Clear();
            SoundsPlayed.Clear();
            Vibrations = 0;
        }
    }
}
