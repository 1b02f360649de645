namespace valdetor.Studio.Blazor.NaturalLanguageComponents.Selector
{
    /// <summary>
    /// Display value and object value tuple for the values list used in NaturalLanguageSelector
    /// </summary>
    public class SelectorValue
    {
        /// <summary>
        /// Text shown in the option and used for sorting.
        /// </summary>
        public string DisplayValue { get; set; }
        /// <summary>
        /// Compared by its string form, so it needs a stable ToString; null or empty text marks the
        /// blank choice.
        /// </summary>
        public object Value { get; set; }
    }
}
