namespace valdetor.Actions
{
	using System.Text.Json;
	using System.Threading.Tasks;

	/// <summary>
	/// Defines the entity types in valdetor Studio for action logging.
	/// </summary>
	public enum CyraNexEntity
	{
		/// <summary>
		/// Site entity (whole valdetor site).
		/// </summary>
		Site = 0,

		/// <summary>
		/// Company entity.
		/// </summary>
		Company = 1,

		/// <summary>
		/// Project entity.
		/// </summary>
		Project = 2,

		/// <summary>
		/// Dataset entity.
		/// </summary>
		Dataset = 3,

		/// <summary>
		/// Dashboard entity.
		/// </summary>
		Dashboard = 4,

		/// <summary>
		/// Dashboard Panel entity.
		/// </summary>
		DashboardPanel = 5,

		/// <summary>
		/// Investigation entity.
		/// </summary>
		Investigation = 6,

		/// <summary>
		/// Notebook entity.
		/// </summary>
		Notebook = 7,

		/// <summary>
		/// Filter Block entity.
		/// </summary>
		FilterBlock = 8,

		/// <summary>
		/// Calculator Block entity.
		/// </summary>
		CalculatorBlock = 9,

		/// <summary>
		/// Opportunity Block entity.
		/// </summary>
		OpportunityBlock = 10,

		/// <summary>
		/// Insight Block entity.
		/// </summary>
		InsightBlock = 11,

		/// <summary>
		/// Dashboard Block entity.
		/// </summary>
		DashboardBlock = 12,

		/// <summary>
		/// Help entity.
		/// </summary>
		Help = 13,

		/// <summary>
		/// Opportunity entity.
		/// </summary>
		Opportunity = 14,

		/// <summary>
		/// Insight entity.
		/// </summary>
		Insight = 15,
		
		/// <summary>
		/// Notification entity.
		/// </summary>
		Notification = 16,

		/// <summary>
		/// Task entity.
		/// </summary>
		Task = 17,

		/// <summary>
		/// Data page entity.
		/// </summary>
		ShowData = 18,

		/// <summary>
		/// Query templates entity.
		/// </summary>
		Templates = 19
	}

	/// <summary>
	/// Defines the action type in valdetor Studio for action logging
	/// </summary>
	public enum ValdetorWebsiteAction
	{
		/// <summary>
		/// The username + password login is performed for a user to access the site
		/// </summary>
		Login = 0,

		/// <summary>
		/// The user logout action
		/// </summary>
		Logout = 1,

		/// <summary>
		/// The user session ended due to timeout
		/// </summary>
		SessionEnded = 2,

		/// <summary>
		/// The viewing of any entity page
		/// </summary>
		View = 3,

		/// <summary>
		/// The viewing of any entity page in read only mode
		/// </summary>
		ViewReadOnly = 4,

		/// <summary>
		/// Starting of the adding of a new entity
		/// </summary>
		AddBegin = 5,

		/// <summary>
		/// The adding of a new entity
		/// </summary>
		Add = 6,

		/// <summary>
		/// The process of adding a new entity ended successfully
		/// </summary>
		AddEnded = 7,

		/// <summary>
		/// The start of the editing of an entity
		/// </summary>
		EditBegin = 8,

		/// <summary>
		/// The editing of an entity
		/// </summary>
		Edit = 9,

		/// <summary>
		/// The process of an entity editing ended successfully
		/// </summary>
		EditEnded = 10,

		/// <summary>
		/// Start of deleting of an entity
		/// </summary>
		DeleteBegin = 11,

		/// <summary>
		/// The deletion of an entity
		/// </summary>
		Delete = 12,

		/// <summary>
		/// Start of modifying of an entity
		/// </summary>
		ChangeBegin = 13,

		/// <summary>
		/// Modifying of an entity
		/// </summary>
		Change = 14,

		/// <summary>
		/// Select of a row in a list of choices
		/// </summary>
		Select = 15,

		/// <summary>
		/// Click of a link
		/// </summary>
		LinkClick = 16,

		/// <summary>
		/// Begin of a file upload
		/// </summary>
		BeginUpload = 17,

		/// <summary>
		/// File upload
		/// </summary>
		Upload = 18,

		/// <summary>
		/// Data export feature click
		/// </summary>
		Export = 19,

		/// <summary>
		/// Some action with large future time requirements. Used to log the beginning of a task.
		/// </summary>
		Attempt = 20,

		/// <summary>
		/// Save/commit of a task.
		/// </summary>
		Save = 21,

		/// <summary>
		/// Load of a task.
		/// </summary>
		Load = 22,

		/// <summary>
		/// execute of a task.
		/// </summary>
		Execute = 23,

		/// <summary>
		/// begin the reordering of blocks within the Query Builder.
		/// </summary>
		BlockReorderBegin = 24,

		/// <summary>
		/// cancels or completes the reordering of blocks within the Query Builder.
		/// </summary>
		BlockReorderEnded = 25,

		/// <summary>
		/// Updates (refreshes) a data set within valdetor studio.
		/// </summary>
		UpdateDataset = 26,

		/// <summary>
		/// Updates (refreshes) a thumbnail
		/// </summary>
		UpdateThumbnail = 27
	}
}
