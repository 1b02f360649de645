/*
 * Plain data holder for one search result, with nullable fields for entity type, titles,
 * description, URL and notebook id.
 */
namespace valdetor.Studio.Shared.Components
{
    public class SearchItem
    {
        public string? EntityType { get; set; }
        public string? BlockTitle { get; set; }
        public string? InvestigationName { get; set; }
        public string? AnaylsisName { get; set; }
        public string? Description { get; set; }
        public string? Url { get; set; }
        public Guid? NotebookId { get; set; }
    }
}
