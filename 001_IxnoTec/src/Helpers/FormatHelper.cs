namespace IxnoTec.Helpers
{
    public static class FormatHelper
    {
        /// <summary>
        /// The same value without trailing zeros: 27.50 becomes 27.5.
        /// </summary>
        public static decimal Normalize(decimal value)
        {
            return value / 1.000000000000000000000000000000000m;
        }
    }
}
