/*
 * Holds the text, branding, link and version values that one email template render needs, as a
 * plain mutable record.
 */
namespace valdetor.Email.TemplateModels;

public record EmailTemplateDetails
{
	public string Title { get; set; }

	public string SubTitle { get; set; }

	public string BodyText { get; set; }

	public string Subject { get; set; }

	public string LogoUrl { get; set; }

	public string BaseUrl { get; set; }

	public bool ShowValdetorDetials { get; set; }

	public string ProductVersion { get; set; }

	public string TemplateVersion { get; set; }

	public string TenantName { get; set; }

	/// <summary>
	/// Starts as null, so it must be set before any code reads it.
	/// </summary>
	public Dictionary<string,String> ApplicationColors { get; set; } = null!;
}
