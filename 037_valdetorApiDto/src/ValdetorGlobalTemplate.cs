namespace valdetor.Api.Dto
{
	/// <summary>
	/// This API model returns the valdetor global template definition. Used for sending the global template to client.
	/// </summary>
	public class ValdetorGlobalTemplate
	{
		/// <summary>
		/// The url to the thumbnail file
		/// </summary>
		public string ThumnailUrl { get; set; }

		/// <summary>
		/// The date on which the thumbnail was last uploaded
		/// </summary>
		public DateTime? ThumnailLastModified { get; set; }

		/// <summary>
		/// Does the dashboard have thumbnail image?
		/// </summary>
		public bool HasThumbnail { get; set; }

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
		/// The mcl text of the template
		/// </summary>
		public string MclText { get; set; }

		/// <summary>
		/// The unicue ID of the tenant that allows access to this template.  If empty, it means the template is for global use.
		/// </summary>
		public Guid? TenantId { get; set; }

		/// <summary>
		/// The date on which the template was created in valdetor DXP
		/// </summary>
		public DateTime DateCreated { get; set; }

		/// <summary>
		/// The date when the template was modified in valdetor DXP
		/// </summary>
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// The unique ID of the user who created the template.  If NULL, we don't know the user or the template is for global use
		/// </summary>
		public Guid? CreatedBy { get; set; }

		/// <summary>
		/// The full name of the user who created the template.  This will usually be NULL, since we don't keep this information.
		/// </summary>
		public string CreatedByName { get; set; }

		/// <summary>
		/// The unique ID of the user who modified the template.  If NULL, we don't know the user or the template is for global use
		/// </summary>
		public Guid? ModifiedBy { get; set; }

		/// <summary>
		/// The full name of the user who modified the template.  This will usually be NULL.
		/// </summary>
		public string ModifiedByName { get; set; }

		/// <summary>
		/// The category of the template.  This is a short text used to help with organizing a larger number of templates
		/// </summary>
		public string Category { get; set; }

		/// <summary>
		/// The name of the business process this dashboard is designed to work with.
		/// </summary>
		public string ProcessName { get; set; }

		/// <summary>
		/// The unique ID of the notebook where this template was created from.  Nomrally will be NULL in the notebook
		/// </summary>
		public Guid? OriginatingNotebookId { get; set; }
	}
}
