// Stand-in for Unity's UnityEngine: Screen (size set by the player, 480x800 by default).
namespace UnityEngine
{
    public static class Screen
    {
        internal static int s_width = 480;
        internal static int s_height = 800;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
    }
}
