namespace valdetor.Email.TemplateModels
{
    /// <summary>
    /// Highlights band of the weekly digest e-mail; AlertsUrl is where its "View all alerts" button leads.
    /// </summary>
    public class AlertHighlightSection
    {
        public string AlertsUrl { get; set; }
    }
}
