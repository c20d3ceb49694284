using System;

namespace Assets.Scripts.Helpers
{
    public static class Extensions
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// A random value from -variance to variance.
        /// </summary>
        public static float RandomRange(float variance)
        {
            return (float)(_random.NextDouble() * 2 - 1) * variance;
        }

        /// <summary>
        /// Shuffles the array in place.
        /// </summary>
        public static void ShuffleArray<T>(this T[] array)
        {
            for (int i = array.Length - 1; i > 0; i--)
            {
                int j = _random.Next(i + 1);
                (array[i], array[j]) = (array[j], array[i]);
            }
        }
    }
}
