namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// How several event values collapse into one per case; All keeps them all.
    /// </summary>
    public enum EventSelectionType
    {
        First = 1,
        Last = 2,
        Sum = 3,
        Average = 4,
        Min = 5,
        Max = 6,
        All = 7,
        /// <summary>Only the case attributes, no event values.</summary>
        OnlyCases = 8,
        /// <summary>The value on the named activity's event.</summary>
        Any = 9,
        /// <summary>The value on the event just before the named activity's event.</summary>
        BeforeEvent = 10,
        /// <summary>The value on the event just after the named activity's event.</summary>
        AfterEvent = 11
    }
}
