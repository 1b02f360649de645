namespace valdetor.BlockViews.CommonViews.Process
{
    /// <summary>
    /// Selects the single statistic shown on labels; Count is 0 and is the default.
    /// </summary>
    public enum ELabelDisplayType
    {
        Count, // display count only 
        Average, // display Average only 
        Sum,  // Display sum only
        Median, // display median only 
        Max,  // display max only 
        Stdev, //  display stdev only 
        None, // no label chosen
        Auto, // the map picks the label
    }
}
