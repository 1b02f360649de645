/*
 * Names the origin of a generated link. The tiny-link generator writes the member name, not the
 * number, into the sourcetag query value, so renaming a member changes the stored text while the
 * Display name stays as shown. Note that the names dashboard and Dashboard differ only by letter
 * case.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.Studio.Helpers.TinyUrl
{
    public enum ETinyUrlSourceType
    {
        [Display(Name = "Studio")]
        studio = 1,
        [Display(Name = "Email")]
        email = 2,
        [Display(Name = "Studio Generated")]
        studiogenerated = 3,
        [Display(Name = "User Copied")]
        usercopied = 4,
        [Display(Name = "Internal")]
        Internal = 5,
        [Display(Name = "External Source")]
        ExternalSource = 6,
        [Display(Name = "API")]
        ApiController = 7,
        [Display(Name = "Alerts")]
        Alerts = 8,
        [Display(Name = "Dashboard Link")]
        DashboardLink = 9,
        [Display(Name = "Analyst")]
        Analyst = 10,
        [Display(Name = "Data Grid Email")]
        DataGridEmail = 11,
        [Display(Name = "Notebook")]
        Notebook = 12,
        [Display(Name = "Notebook Block")]
        NotebookBlock = 13,
        [Display(Name = "Notebook Id")]
        NotebookId = 14,
        [Display(Name = "Block")]
        Block = 15,
        [Display(Name = "Dashboard")]
        Dashboard = 16,
        /// <summary>
        /// The name of this member (17) differs from Dashboard (16) only by case, so any lookup
        /// that ignores case cannot tell the two apart.
        /// </summary>
        [Display(Name = "Dashboard Share")]
        dashboard = 17,
        [Display(Name = "Enrichment Notebook")]
        EnrichmentNotebook = 18
    }
}
