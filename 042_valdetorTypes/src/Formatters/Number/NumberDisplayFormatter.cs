/*
 * Abstract base for formatters of int, short, long, float, double and decimal. Format(object)
 * applies the base validity check, then matches the boxed value to the typed overload each
 * subclass implements.
 */
namespace valdetor.Types.Formatters.Number
{
    public abstract class NumberDisplayFormatter : BaseDisplayFormatter, IDisplayFormatter<int>, IDisplayFormatter<short>,
                                                   IDisplayFormatter<long>, IDisplayFormatter<float>,
                                                   IDisplayFormatter<double>, IDisplayFormatter<decimal>
    {
        public abstract string Format(int value);

        public abstract string Format(short value);

        public abstract string Format(long value);

        public abstract string Format(float value);

        public abstract string Format(double value);

        public abstract string Format(decimal value);

        public override string Format(object value)
        {
            if (IsValidType(value))
            {
                switch (value)
                {
                    case int i:
                        return Format(i);
                    case short s:
                        return Format(s);
                    case long l:
                        return Format(l);
                    case float f:
                        return Format(f);
                    case double d:
                        return Format(d);
                    case decimal dec:
                        return Format(dec);
                }
            }

            // Other types, such as byte, uint or a numeric string, and values the base check
            // rejects go to _defaultFormatter. A boxed value matches only by its exact runtime
            // type, so a boxed short never reaches the int overload.
            return _defaultFormatter.Format(value);
        }
    }
}
