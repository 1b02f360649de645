namespace valdetor.Api.Dto
{
	/// <summary>
	/// This API model returns the global template content. Used for sending the global templates list to the client.
	/// </summary>
	public class ValdetorGlobalTemplateInfo
	{
		/// <summary>
		/// The unique identifier of the template
		/// </summary>
		public Guid NotebookTemplateId { get; set; }

		/// <summary>
		/// The name of the template
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// The description of the template
		/// </summary>
		public string Description { get; set; }
		
		/// <summary>
		/// The date when the template was modified in valdetor DXP
		/// </summary>
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// The category of the template.  This is a short text used to help with organizing a larger number of templates
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// The name of the business process this dashboard is designed to work with.
		/// </summary>
		public string ProcessName { get; set; }
		/// <summary>
		/// The url to the thumbnail file
		/// </summary>
		public string ThumnailUrl { get; set; }

		/// <summary>
		/// The date on which the thumbnail was last uploaded
		/// </summary>
		public DateTime? ThumnailLastModified { get; set; }

		/// <summary>
		/// The unicue ID of the tenant that allows access to this template.  If empty, it means the template is for global use.
		/// </summary>
		public Guid? TenantId { get; set; }

		/// <summary>
		/// Does the dashboard have thumbnail image?
		/// </summary>
		public bool HasThumbnail { get; set; }

		/// <summary>
		/// Is the dashboard a global dashboard for valdetor?
		/// </summary>
		public bool IsGlobal { get; set; }

		/// <summary>
		/// The sort order of the dashboard - default dashboard that gets automatically attached to every notebook
		/// </summary>
		public int AutoAddedDefaultSortOrder { get; set; }
	}
}
