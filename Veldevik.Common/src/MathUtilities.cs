namespace Veldevik.Common
{
    /// <summary>
    /// Small arithmetic helpers.
    /// </summary>
    public static class MathUtilities
    {
        /// <summary>
        /// Gets a boolean value that indicates whether the value is even.
        /// </summary>
        public static bool IsEven(int value)
        {
            return (value & 1) == 0;
        }

        /// <summary>
        /// Limits a value to the range from min to max.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
