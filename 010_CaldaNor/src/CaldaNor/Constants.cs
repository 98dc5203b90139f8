namespace CaldaNor
{
    public static class Constants
    {
        /// <summary>
        /// The plus-minus sign that prefixes a symmetric range ("± 10 µV").
        /// </summary>
        public const string wideScth = "±";
    }
}
