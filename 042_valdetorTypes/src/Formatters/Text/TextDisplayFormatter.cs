namespace valdetor.Types.Formatters.Text
{
    public class TextDisplayFormatter : IDisplayFormatter, IDisplayFormatter<object>, IDisplayFormatter<string>
    {
        /// <summary>
        /// Null gives an empty string. Any other value goes through its own ToString.
        /// </summary>
        public virtual string Format(object value)
        {
            if (IsValidType(value))
            {
                var textValue = value?.ToString() ?? string.Empty;
                return Format(textValue);
            }
            else
            {
                return System.String.Empty;
            }
        }

        /// <summary>
        /// Takes the data in the value and returns it as a string formatted via the options used within the formatter class.
        /// The value has to be a valid type, otherwise a blank string will be returned.
        /// </summary>
        /// <param name="value">The value you want to be formatted as a string.</param>
        /// <returns>The string representation of the value.</returns>
        public string Format(string value)
        {
            // Null and empty both normalise to string.Empty, so the result is never null.
            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Tests if the value is valid for this particular formatter
        /// </summary>
        /// <param name="value">Value to be tested for valid.</param>
        /// <returns>True if is valid for the current formatter, false if not.</returns>
        public bool IsValidType(object value)
        {
            // Every non-null value is accepted, whatever its type.
            return value != null;
        }
    }
}
