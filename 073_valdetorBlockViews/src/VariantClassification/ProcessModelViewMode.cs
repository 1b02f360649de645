namespace valdetor.BlockViews.VariantClassification
{
    /// <summary>
    /// View mode for displaying the process model alongside variant classification.
    /// </summary>
    public enum ProcessModelViewMode
    {
        /// <summary>
        /// Show the tabular ProcessTree view.
        /// </summary>
        ProcessTree,

        /// <summary>
        /// Show the graphical BPMN-style model.
        /// </summary>
        Bpmn
    }
}
