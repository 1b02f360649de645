namespace valdetor.Types.Formatters.Text
{
    /// <summary>
    /// Formatter to return all text in lower case
    /// Note that this will still return all numbers in numeric presentation, it is only designed to affect text based values
    /// </summary>
    public class LowerCaseTextDisplayFormatter : TextDisplayFormatter
    {
        /// <summary>
        /// Runs the base formatting first, so null still gives an empty string. Casing uses the
        /// current culture.
        /// </summary>
        public override string Format(object value)
        {
            string s = base.Format(value);
            if (!string.IsNullOrEmpty(s))
            {
                return s.ToLower();
            }

            return s;
        }
    }
}
