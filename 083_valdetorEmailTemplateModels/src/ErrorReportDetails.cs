namespace valdetor.Email.TemplateModels;

/// <summary>
/// Model of the error report e-mail a user sends from the studio: who reports, from which tenant,
/// and what they add. Each property fills the {{Name}} placeholder of the "errorReport" template.
/// </summary>
public record ErrorReportDetails
{
	public string? Name { get; set; }

	public string? EmailAddress { get; set; }

	public string? AdditionalDetails { get; set; }

	public string? TenantName { get; set; }

	public string? UserEmail { get; set; }
}
