namespace valdetor.DatasetOperatorViews
{
    /// <summary>
    /// Where this library's editor sources sit; editors put it before their own file name when
    /// they report where an error was raised.
    /// </summary>
    internal static class Program
    {
        public const string FilePath = "valdetor.DatasetOperatorViews\\";
    }
}
