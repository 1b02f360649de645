using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.Studio.Shared.Services.ColumnAnalysis;

namespace valdetor.Studio.Shared.Components.AIProjectWizard.Models
{
	/// <summary>
	/// State container for the AI Project Wizard.
	/// Holds CSV upload, column mapping, and project metadata for creating projects from CSV uploads.
	/// </summary>
	public class AIProjectWizardState
	{
		#region CSV Upload Properties

		/// <summary>
		/// Gets or sets the path to the uploaded CSV file
		/// </summary>
		public string? CsvFilePath { get; set; }

		/// <summary>
		/// Gets or sets the original file name from the upload
		/// </summary>
		public string? OriginalFileName { get; set; }

		/// <summary>
		/// Gets or sets the file size in bytes
		/// </summary>
		public long FileSize { get; set; }

		/// <summary>
		/// Gets or sets the detected/suggested project name
		/// </summary>
		public string? ProjectName { get; set; }

		/// <summary>
		/// Gets or sets the AI-generated project description
		/// </summary>
		public string? ProjectDescription { get; set; }

		/// <summary>
		/// Gets or sets whether the project name was AI-generated
		/// </summary>
		public bool IsProjectNameAiGenerated { get; set; }

		/// <summary>
		/// Gets or sets the confidence level for the project name (0-100)
		/// </summary>
		public int ProjectNameConfidence { get; set; }

		/// <summary>
		/// Gets or sets the detected columns from CSV analysis
		/// </summary>
		public List<DetectedColumn> DetectedColumns { get; set; } = new();

		/// <summary>
		/// Gets or sets sample rows for preview
		/// </summary>
		public List<string[]> SampleRows { get; set; } = new();

		/// <summary>
		/// Gets or sets the total row count in the CSV
		/// </summary>
		public int TotalRowCount { get; set; }

		#endregion

		#region Column Mapping Properties

		/// <summary>
		/// Gets or sets the selected Case ID column
		/// </summary>
		public string? CaseIdColumn { get; set; }

		/// <summary>
		/// Gets or sets the selected Activity column
		/// </summary>
		public string? ActivityColumn { get; set; }

		/// <summary>
		/// Gets or sets the selected Timestamp column
		/// </summary>
		public string? TimestampColumn { get; set; }

		/// <summary>
		/// Gets or sets the selected Resource column (optional)
		/// </summary>
		public string? ResourceColumn { get; set; }

		/// <summary>
		/// Gets or sets the confidence level for Case ID detection (0-100)
		/// </summary>
		public int CaseIdConfidence { get; set; }

		/// <summary>
		/// Gets or sets the confidence level for Activity detection (0-100)
		/// </summary>
		public int ActivityConfidence { get; set; }

		/// <summary>
		/// Gets or sets the confidence level for Timestamp detection (0-100)
		/// </summary>
		public int TimestampConfidence { get; set; }

		/// <summary>
		/// Gets or sets the confidence level for Resource detection (0-100)
		/// </summary>
		public int ResourceConfidence { get; set; }

		#endregion

		#region AI Goals Properties

		/// <summary>
		/// Gets or sets the AI analysis goals
		/// </summary>
		public string? AIGoals { get; set; }

		#endregion

		#region Email Notification Properties

		/// <summary>
		/// Gets or sets whether email notifications are enabled
		/// </summary>
		public bool EnableEmailNotification { get; set; }

		/// <summary>
		/// Gets or sets the email report frequency
		/// </summary>
		public ReportFrequency EmailFrequency { get; set; }

		/// <summary>
		/// Gets or sets the selected report type
		/// </summary>
		public AIReportType SelectedReportType { get; set; }

		#endregion

		#region Creation Result Properties

		/// <summary>
		/// Gets or sets the created project ID after completion
		/// </summary>
		public Guid? CreatedProjectId { get; set; }

		/// <summary>
		/// Gets or sets the created dataset ID after completion
		/// </summary>
		public Guid? CreatedDatasetId { get; set; }

		#endregion

		#region Computed Properties

		/// <summary>
		/// Checks if a valid CSV has been uploaded
		/// </summary>
		public bool HasValidUpload => !string.IsNullOrEmpty(CsvFilePath) && System.IO.File.Exists(CsvFilePath);

		/// <summary>
		/// Checks if project name is valid
		/// </summary>
		public bool HasValidProjectName => !string.IsNullOrWhiteSpace(ProjectName);

		/// <summary>
		/// Checks if column mapping is valid (required columns selected)
		/// </summary>
		public bool HasValidColumnMapping => !string.IsNullOrEmpty(CaseIdColumn) &&
		                                     !string.IsNullOrEmpty(ActivityColumn) &&
		                                     !string.IsNullOrEmpty(TimestampColumn);

		/// <summary>
		/// Checks if can proceed from upload step
		/// </summary>
		public bool CanProceedFromStep1 => HasValidUpload;

		/// <summary>
		/// Checks if can proceed from configuration step
		/// </summary>
		public bool CanProceedFromStep2 => HasValidProjectName && HasValidColumnMapping;

		/// <summary>
		/// Checks if can proceed from AI goals step
		/// </summary>
		public bool CanProceedFromStep3 => true; // AI goals are optional

		/// <summary>
		/// Checks if can proceed from review step
		/// </summary>
		public bool CanProceedFromStep4 => true; // Email settings are optional

		/// <summary>
		/// Gets columns that look like datetime columns
		/// </summary>
		public List<DetectedColumn> DateTimeColumns => DetectedColumns.Where(c => c.IsDateTime).ToList();

		/// <summary>
		/// Gets columns that look like string/text columns
		/// </summary>
		public List<DetectedColumn> StringColumns => DetectedColumns.Where(c => c.IsString).ToList();

		#endregion

		#region Methods

		/// <summary>
		/// Updates column mappings from service result
		/// </summary>
		public void ApplyColumnSelection(ColumnSelectionResult selection)
		{
			// Copies all four mappings as given, overwriting any selection the user already made.
			// A null ResourceColumn clears the optional resource mapping, and a null required
			// column makes HasValidColumnMapping false.
			CaseIdColumn = selection.CaseIdColumn;
			CaseIdConfidence = selection.CaseIdConfidence;
			ActivityColumn = selection.ActivityColumn;
			ActivityConfidence = selection.ActivityConfidence;
			TimestampColumn = selection.TimestampColumn;
			TimestampConfidence = selection.TimestampConfidence;
			ResourceColumn = selection.ResourceColumn;
			ResourceConfidence = selection.ResourceConfidence;
		}

		/// <summary>
		/// Updates project metadata from service result
		/// </summary>
		public void ApplyProjectMetadata(ProjectMetadataResult metadata)
		{
			// Overwrites the name unconditionally. A null or whitespace name from the service
			// blocks step 2 through HasValidProjectName.
			ProjectName = metadata.ProjectName;
			ProjectDescription = metadata.ProjectDescription;
			// The name confidence is kept on the same 0-100 scale as the column confidences. It is
			// not checked here.
			ProjectNameConfidence = metadata.Confidence;
			IsProjectNameAiGenerated = metadata.IsAiGenerated;
		}

		/// <summary>
		/// Resets the wizard state for a new project
		/// </summary>
		public void Reset()
		{
			// Restores every field to what a new instance holds, so one instance can be reused for
			// another upload. The two enum fields are the exception: a new instance starts them at
			// their default values, but Reset sets them to Once and InsightsReport.
			CsvFilePath = null;
			OriginalFileName = null;
			FileSize = 0;
			ProjectName = null;
			ProjectDescription = null;
			IsProjectNameAiGenerated = false;
			ProjectNameConfidence = 0;
			// Clears the existing lists in place rather than replacing them, so any code still
			// holding a reference to DetectedColumns or SampleRows sees them empty.
			DetectedColumns.Clear();
			SampleRows.Clear();
			TotalRowCount = 0;
			CaseIdColumn = null;
			ActivityColumn = null;
			TimestampColumn = null;
			ResourceColumn = null;
			CaseIdConfidence = 0;
			ActivityConfidence = 0;
			TimestampConfidence = 0;
			ResourceConfidence = 0;
			AIGoals = null;
			EnableEmailNotification = false;
			// After Reset, EmailFrequency and SelectedReportType may differ from a freshly
			// constructed state. Code that checks for "untouched" enum values must allow for both.
			EmailFrequency = ReportFrequency.Once;
			SelectedReportType = AIReportType.InsightsReport;
			CreatedProjectId = null;
			CreatedDatasetId = null;
		}

		#endregion
	}

	/// <summary>
	/// Result of AI project creation
	/// </summary>
	public class AIProjectCreationResult
	{
		/// <summary>
		/// Success is the only reliable outcome flag. Ok leaves ErrorMessage null, and Fail leaves
		/// ProjectId null.
		/// </summary>
		public bool Success { get; set; }
		public string? ErrorMessage { get; set; }
		public Guid? ProjectId { get; set; }
		public string? ProjectName { get; set; }
		public Guid? DatasetId { get; set; }
		public string? DatasetName { get; set; }
		/// <summary>
		/// CaseCount and EventCount stay 0 unless set after construction, because neither factory
		/// assigns them. The same holds for DatasetId and DatasetName.
		/// </summary>
		public int CaseCount { get; set; }
		public int EventCount { get; set; }

		/// <summary>
		/// Builds a success result with only the project identity filled in. Callers set any
		/// dataset details themselves.
		/// </summary>
		public static AIProjectCreationResult Ok(Guid projectId, string projectName) => new()
		{
			Success = true,
			ProjectId = projectId,
			ProjectName = projectName
		};

		/// <summary>
		/// Builds a failure result. No identifiers are set, so ProjectId and DatasetId stay null
		/// and ProjectName stays null.
		/// </summary>
		public static AIProjectCreationResult Fail(string error) => new()
		{
			Success = false,
			ErrorMessage = error
		};
	}
}
