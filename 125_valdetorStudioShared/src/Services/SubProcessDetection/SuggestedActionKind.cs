namespace valdetor.Studio.Shared.Services.SubProcessDetection
{
    /// <summary>
    /// Categorises the kind of follow-up action a user can take.
    /// Each kind maps to a distinct UI affordance (navigation, dialog, etc.) in the
    /// DatasetHealthPage.razor for executing the actual fix.
    /// </summary>
    public enum SuggestedActionKind
    {
        /// <summary>Display-only. No button on the UI.</summary>
        ReviewOnly,

        /// <summary>Open the Split dataset dialog pre-filled with one bucket per start activity.</summary>
        SplitByStartActivity,

        /// <summary>Open the Split dataset dialog pre-filled with the recommended attribute key.</summary>
        SplitByAttribute,

        /// <summary>Open the Component Detection dialog.</summary>
        SplitByComponent,

        /// <summary>Open the Source Separation dialog.</summary>
        SplitBySource,
    }
}
