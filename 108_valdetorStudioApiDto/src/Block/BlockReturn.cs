using System;
using System.Text.Json.Serialization;

namespace valdetor.Studio.Api.Dto.Block
{
	/// <summary>
	/// Block instance data
	/// </summary>
	public record BlockReturn
	{
		/// <summary>
		/// Block unique identifier
		/// </summary>
		[JsonPropertyName("blockId")]
		public required Guid BlockId { get; set; }

		/// <summary>
		/// Parent notebook identifier
		/// </summary>
		[JsonPropertyName("notebookId")]
		public required Guid NotebookId { get; set; }

		/// <summary>
		/// Block type (Calculate, Chart, LogView, etc.)
		/// </summary>
		[JsonPropertyName("blockType")]
		public required string BlockType { get; set; }

		/// <summary>
		/// Block title
		/// </summary>
		[JsonPropertyName("blockTitle")]
		public required string BlockTitle { get; set; }

		/// <summary>
		/// Block description
		/// </summary>
		[JsonPropertyName("blockDescription")]
		public string? BlockDescription { get; set; }

		/// <summary>
		/// Execution order within notebook
		/// </summary>
		[JsonPropertyName("blockOrder")]
		public required int BlockOrder { get; set; }

		/// <summary>
		/// Block configuration data (JSON string)
		/// </summary>
		[JsonPropertyName("configuration")]
		public string? Configuration { get; set; }

		/// <summary>
		/// Whether block is disabled
		/// </summary>
		[JsonPropertyName("isDisabled")]
		public required bool IsDisabled { get; set; }

		/// <summary>
		/// Date created
		/// </summary>
		[JsonPropertyName("dateCreated")]
		public required DateTime DateCreated { get; set; }

		/// <summary>
		/// Date modified (null if never modified)
		/// </summary>
		[JsonPropertyName("dateModified")]
		public DateTime? DateModified { get; set; }

		/// <summary>
		/// User who created this block
		/// </summary>
		[JsonPropertyName("createdBy")]
		public Guid? CreatedBy { get; set; }

		/// <summary>
		/// User who last modified this block
		/// </summary>
		[JsonPropertyName("modifiedBy")]
		public Guid? ModifiedBy { get; set; }

		/// <summary>
		/// Last execution date
		/// </summary>
		[JsonPropertyName("lastExecutionDate")]
		public DateTime? LastExecutionDate { get; set; }

		/// <summary>
		/// Last execution status (Success, Error, NotExecuted)
		/// </summary>
		[JsonPropertyName("lastExecutionStatus")]
		public string? LastExecutionStatus { get; set; }

		/// <summary>
		/// Execution count
		/// </summary>
		[JsonPropertyName("executionCount")]
		public int ExecutionCount { get; set; }
	}
}
