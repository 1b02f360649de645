/*
 * Holds exchange rates as directed currency pairs and converts amounts with them.
 * CurrencyPairList.GetDefaultList fills a list from fixed USD-based rates, and for CAD or EUR it
 * rebases those same rates by dividing each one by that currency's own USD rate. CalculateCurrency
 * finds the first pair whose from and to codes match exactly and multiplies the amount by its
 * rate, so a rate is the number of target units per one source unit.
 */
using System.Collections.Generic;
using System.Linq;
using valdetor.Engine.SuperMath;

namespace valdetor.Engine.Model
{
    /// <summary>
    /// One directed rate: one FromCurrency unit is worth Rate ToCurrency units, and FromDescription
    /// names only the source currency.
    /// </summary>
    public class CurrencyPair
    {
        public CurrencyPair(
            string fromCurrency,
            string toCurrency,
            float rate,
            string fromDescription)
        {
            FromCurrency = fromCurrency;
            FromDescription = fromDescription;
            ToCurrency = toCurrency;
            Rate = rate;
        }

        public string FromCurrency { get; set; }

        public string ToCurrency { get; set; }

        public float Rate { get; set; }

        public string FromDescription { get; set; }
    }

    public class CurrencyPairList
    {
        private readonly List<CurrencyPair> _list;

        public CurrencyPairList()
        {
            _list = new List<CurrencyPair>();
        }

        /// <summary>
        /// Returns the list instance itself rather than a copy, so additions or removals by callers
        /// change what FindPair searches.
        /// </summary>
        public List<CurrencyPair> List
        {
            get { return _list; }
        }

        /// <summary>
        /// Each call builds a new list, and a base code other than USD, CAD or EUR matches no case
        /// and yields an empty list.
        /// </summary>
        public static CurrencyPairList GetDefaultList(string baseCurrency)
        {
            CurrencyPairList newList = new CurrencyPairList();
            switch (baseCurrency)
            {
                case "USD":
                    newList.AddPair("CAD", "USD", (float)0.79, "Canadian Dollars");
                    newList.AddPair("EUR", "USD", (float)1.2147, "Euro");
                    newList.AddPair("GBP", "USD", (float)1.41, "Pound sterling");
                    newList.AddPair("ZAR", "USD", (float)0.069, "South African Rand");
                    newList.AddPair("SEK", "USD", (float)0.12, "Swedish Krona");
                    newList.AddPair("MXN", "USD", (float)0.049, "Mexican Peso");
                    newList.AddPair("TRY", "USD", (float)0.14, "Turkish lira");
                    newList.AddPair("NZD", "USD", (float)0.7322900, "New Zealand Dollar");
                    newList.AddPair("CHF", "USD", (float)1.11, "Swiss Franc");
                    newList.AddPair("DKK", "USD", (float)0.16, "Danish Krone");
                    newList.AddPair("HKD", "USD", (float)0.13, "Hong Kong Dollar");
                    newList.AddPair("TWD", "USD", (float)0.036, "New Taiwan dollar");
                    newList.AddPair("KRW", "USD", (float)0.0009, "South Korean won");
                    newList.AddPair("RMB", "USD", (float)0.15, "Chinese Yuan");
                    newList.AddPair("AUD", "USD", (float)0.79, "Australian Dollar");
                    newList.AddPair("SGD", "USD", (float)0.74, "Singapore Dollar");
                    newList.AddPair("RUB", "USD", (float)0.014, "Russian Ruble");
                    newList.AddPair("INR", "USD", (float)0.013, "Indian Rupee");
                    newList.AddPair("BRL", "USD", (float)0.19, "Brazilian Real");
                    newList.AddPair("CNY", "USD", (float)0.15, "Chinese Yuan");
                    newList.AddPair("JPY", "USD", (float)0.0091, "Japanese Yen");
                    newList.AddPair("MYR", "USD", (float)0.24, "Malaysian Ringgit");
                    newList.AddPair("THB", "USD", (float)0.038, "Thai Baht");
                    newList.AddPair("SAR", "USD", (float)0.27, "Saudi Riyal");
                    newList.AddPair("RON", "USD", (float)0.23, "Romanian Leu");
                    break;

                case "CAD":
                    // Builds on the USD table and skips CAD itself so no CAD-to-CAD pair is
                    // produced; each rate is divided by CAD's USD rate, e.g. GBP becomes 1.41 /
                    // 0.79 ≈ 1.7848 CAD.
                    foreach (CurrencyPair item in GetDefaultList("USD").List)
                    {
                        if (item.FromCurrency != "CAD")
                        {
                            float fromValue = item.Rate / ((float)0.79);
                            CurrencyPair newPair = new CurrencyPair(item.FromCurrency, "CAD", fromValue, item.FromDescription);
                            newList.AddPair(newPair);
                        }
                    }
                    break;

                case "EUR":
                    foreach (CurrencyPair item in GetDefaultList("USD").List)
                    {
                        if (item.FromCurrency != "EUR")
                        {
                            // Divides by the 1.2147 EUR entry above, so GBP becomes
                            // 1.41 / 1.2147 ≈ 1.1608 EUR.
                            float fromValue = item.Rate / ((float)1.2147);
                            CurrencyPair newPair = new CurrencyPair(item.FromCurrency, "EUR", fromValue, item.FromDescription);
                            newList.AddPair(newPair);
                        }
                    }
                    break;
            }

            return newList;
        }

        /// <summary>
        /// Appends without checking for an existing pair with the same codes; FindPair returns the
        /// earliest match, so a later duplicate is never used.
        /// </summary>
        public CurrencyPair AddPair(string fromCurrency, string toCurrency, float rate, string description)
        {
            CurrencyPair newPair = new CurrencyPair(fromCurrency, toCurrency, rate, description);
            _list.Add(newPair);
            return newPair;
        }

        public CurrencyPair AddPair(CurrencyPair newPair)
        {
            _list.Add(newPair);
            return newPair;
        }

        /// <summary>
        /// Matching is exact and case-sensitive on both codes and does not try the reverse
        /// direction; returns null when nothing matches.
        /// </summary>
        private CurrencyPair FindPair(string fromCurrency, string toCurrency)
        {
            return _list.Where(p => p.FromCurrency == fromCurrency && p.ToCurrency == toCurrency).FirstOrDefault();
        }

        /// <summary>
        /// For example, CalculateCurrency(100, "GBP", "USD") finds rate 1.41 and returns 141, while
        /// a pair that is not in the list returns null rather than throwing.
        /// </summary>
        public float? CalculateCurrency(float curValue, dynamic fromCurrency, string toCurrency)
        {
            CurrencyPair pair = FindPair(fromCurrency, toCurrency);
            if (pair == null)
            {
                return null;
            }

            // The product and 2 are passed to SuperMath.Rounding.Round and the result is cast back
            // to float, so a value such as 0.01 still carries float representation error.
            return (float)SuperMath.Rounding.Round((curValue * pair.Rate), 2);
        }
    }
}
