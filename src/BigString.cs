using System;
using System.Globalization;

namespace Big
{
    /// <summary>
    /// Short display text for big numbers: below 1000 the number itself ("999", "12.5"), then
    /// three digits at most with a suffix: K, M, B, T, then aa, ab, ... az, ba, ...
    /// </summary>
    public static class BigString
    {
        static readonly string[] SUFFIXES = { "", "K", "M", "B", "T" };

        public static string ToString(BigDouble value, int decimals = 2)
        {
            string format = decimals > 0 ? "0." + new string('#', decimals) : "0";
            if (value.exponent < 3)
            {
                return (value.numerator * Math.Pow(10, value.exponent)).ToString(format, CultureInfo.InvariantCulture);
            }
            int group = value.exponent / 3;
            double shown = value.numerator * Math.Pow(10, value.exponent % 3);
            return shown.ToString(format, CultureInfo.InvariantCulture) + Suffix(group);
        }

        static string Suffix(int group)
        {
            if (group < SUFFIXES.Length)
            {
                return SUFFIXES[group];
            }
            int letters = group - SUFFIXES.Length;
            return new string(new[] { (char)('a' + letters / 26 % 26), (char)('a' + letters % 26) });
        }
    }
}
