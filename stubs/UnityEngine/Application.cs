// Stand-in for Unity's UnityEngine: Application (levels, data path, URLs, quit) and its enums.
namespace UnityEngine
{
    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum SystemLanguage
    {
        English = 10
    }

    public enum RuntimePlatform
    {
        Android = 11
    }

    public sealed class Application
    {
        internal static string s_levelName = "";
        internal static int s_level = -1;

        public static string persistentDataPath { get { return Engine.DataPath; } }

        public static string loadedLevelName { get { return s_levelName; } }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Reachability, language and platform are fixed at local network, English and Android
        /// here, where Unity reports the running device's real values.
        /// </summary>
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static void LoadLevel(string name) { Engine.RequestLevel(name); }

        public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); Debug.Log("Application.OpenURL: " + url); }

        public static void Quit()
        {
            Engine.QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit", false);
        }
    }
}
