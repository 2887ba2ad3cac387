// Stand-in for Unity's UnityEngine: Handheld, whose vibrations are counted in Engine.Vibrations.
namespace UnityEngine
{
    public sealed class Handheld
    {
        public static void Vibrate()
        {
            Engine.Vibrations++;
        }
    }
}
