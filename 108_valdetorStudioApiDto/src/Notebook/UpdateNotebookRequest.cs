using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Notebook
{
	/// <summary>
	/// Request model for updating a notebook.
	/// </summary>
	public record UpdateNotebookRequest
	{
		/// <summary>
		/// Gets or sets the name of the notebook.
		/// </summary>
		[JsonPropertyName("name")]
		[Required(ErrorMessage = "Name is required")]
		[StringLength(255, ErrorMessage = "Name cannot exceed 255 characters")]
		public required string Name { get; set; }

		/// <summary>
		/// Gets or sets the description of the notebook.
		/// </summary>
		[JsonPropertyName("description")]
		[StringLength(1000, ErrorMessage = "Description cannot exceed 1000 characters")]
		public string? Description { get; set; }

		/// <summary>
		/// Gets or sets the order/position of the notebook for sorting.
		/// </summary>
		[JsonPropertyName("notebookOrder")]
		public decimal? NotebookOrder { get; set; }

		/// <summary>
		/// Gets or sets the modification date of the notebook.
		/// </summary>
		[JsonPropertyName("dateModified")]
		public DateTime? DateModified { get; set; }
	}
}
