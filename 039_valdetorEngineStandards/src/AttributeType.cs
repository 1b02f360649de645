namespace valdetor.Engine.Standards
{
    /// <summary>
    /// Tells whether an attribute sits on cases, events, or both.
    /// </summary>
    public enum AttributeType
    {
        Unknown = 0,
        CaseAttribute = 1,
        EventAttribute = 2,
        Both = 3
    }
}
