using System;

namespace valdetor.Engine.ScriptEngine
{
    /// <summary>
    /// Random values for generated test tables.
    /// </summary>
    public static class RandomHelper
    {
        private const string Letters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string LettersAndDigits = Letters + "0123456789";

        /// <summary>
        /// A string of letters and digits, minLength to maxLength long; null with the chance nullChance (0 to 1).
        /// </summary>
        public static string GetRandomString(int minLength, int maxLength, double nullChance)
        {
            return GetRandom(LettersAndDigits, minLength, maxLength, nullChance);
        }

        /// <summary>
        /// As GetRandomString, with letters only.
        /// </summary>
        public static string GetRandomStringNoNumbers(int minLength, int maxLength, double nullChance)
        {
            return GetRandom(Letters, minLength, maxLength, nullChance);
        }

        /// <summary>
        /// A date and time (whole seconds) somewhere in the given year.
        /// </summary>
        public static DateTime GetRandomDateTimeInYear(int year)
        {
            var start = new DateTime(year, 1, 1);
            var seconds = (long)(start.AddYears(1) - start).TotalSeconds;
            return start.AddSeconds(Random.Shared.NextInt64(seconds));
        }

        private static string GetRandom(string chars, int minLength, int maxLength, double nullChance)
        {
            if (nullChance > 0 && Random.Shared.NextDouble() < nullChance)
            {
                return null;
            }

            var length = Random.Shared.Next(minLength, maxLength + 1);
            var result = new char[length];
            for (var i = 0; i < length; i++)
            {
                result[i] = chars[Random.Shared.Next(chars.Length)];
            }

            return new string(result);
        }
    }
}
