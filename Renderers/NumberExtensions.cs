namespace Renderers
{
    public static class NumberExtensions
    {
        /// <summary>
        /// Whether the number is even (alternating row styles)
        /// </summary>
        public static bool Even(this int number)
        {
            // Also holds for negatives, where odd numbers give -1.
            return number % 2 == 0;
        }
    }
}
