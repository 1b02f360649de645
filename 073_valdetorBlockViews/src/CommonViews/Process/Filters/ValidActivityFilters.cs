namespace valdetor.BlockViews.CommonViews.Process.Filters
{
    /// <summary>
    /// ValidFilters to use on the Filter Activity View
    /// </summary>
    public enum ValidActivityFilters
    {
        /// <summary>
        /// Each negated filter follows its positive one, numbered 0 through 9.
        /// </summary>
        With = 0,
        Without,
        StartsWith,
        DoesntStartWith,
        EndsWith,
        DoesntEndWith,
        Repeat,
        DoesntRepeat,
        WithThis,
        WithoutThis,
    }
}
