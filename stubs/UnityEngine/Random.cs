// Stand-in for Unity's UnityEngine: Random (seedable, repeatable).
namespace UnityEngine
{
    public sealed class Random
    {
        static System.Random s_random = new System.Random(0);
        static int s_seed;

        public static int seed
        {
            get { return s_seed; }
            set
            {
                s_seed = value;
                s_random = new System.Random(value);
            }
        }

        public static float value { get { return (float)s_random.NextDouble(); } }

        public static int Range(int min, int max) { return max <= min ? min : s_random.Next(min, max); }

        /// <summary>
        /// The result never reaches max, whereas Unity's float Range can return max.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)s_random.NextDouble() * (max - min); }
    }
}
