namespace valdetor.Engine.DatasetOperators.Standards
{
    /// <summary>
    /// Derived-attribute versions of the standard dataset-operator notebooks that name theirs here
    /// rather than in their generator; a generator's version goes up when the attributes it
    /// derives change.
    /// </summary>
    public static class DatasetOperatorNotebook
    {
        public const int AccountsPayable = 401;
    }
}
