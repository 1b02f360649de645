/*
 * Defines the fixed file and folder names of a transform project and builds full paths from the
 * project directory given to the constructor. Each path is recomputed with Path.Combine on every
 * access, and nothing checks that it exists. Build outputs sit under the Build folder. The schema,
 * the Python script, case attributes and activities sit under the project root.
 */
using System.Collections.Generic;
using System.IO;

namespace valdetor.Engine.TranformData
{
	/// <summary>
	/// Numbering starts at 1, so the default value 0 matches neither member.
	/// </summary>
	public enum EventLogColumnSourceEnum
	{
		CaseColumn = 1,
		EventColumn = 2
	}

	/// <summary>
	/// Signature for a callback that takes a single progress message string.
	/// </summary>
	public delegate void ProgressMessageDelegate(string message);

	public class TransformProjectSettings
	{
		public const string MainProjectFileName = "MainProject.mprj";

		public const string UsedTableNameFileName = "UsedTableNames.json";
		public const string DesiredEventLogSchemaFilename = "DesiredEventLogSchema.json";

		public const string CopilotInstructionsFileName = "CopilotInstructions.txt";
		public const string CopilotQualityInstructionsFileName = "QualityInstructions.txt";



		public const string DocumentationExcelFileName = "Documentation.xlsx";
		public const string TransformOutputFileName = "TransformOutput.txt";
		public const string TransformRunsFileName = "TransformRuns.txt";
		public const string EventLogCsvFilename = "event_log.csv";
		public const string EventLogBinaryFilename = "event_log.mzz";
		public const string BuildReportFilename = "BuildReport.md";

		/// <summary>
		/// JsonToExcelConverterWithNanoXLSX also uses these folder names to find column-info JSON
		/// under a documentation directory.
		/// </summary>
		public const string CaseAttributesDirectoryName = "CaseAttributes";
		public const string ActivitiesDirectoryName = "Activities";
		public const string DocumentationDirectoryName = "Documentation";
		public const string PlaygroundDirectoryName = "Playground";
		public const string BackupDirectoryName = "Backup";
		public const string BuildDirectoryName = "Build";

		public const string CopilotDirectoryName = "Copilot";

        public const string SchemaDirectoryName = "Schema";


		public const string PythonFileName = "script.py";
		public const string PythonDirectoryName = "Python";

		/// <summary>
		/// Assigned only in the constructor.
		/// </summary>
		public string ConnectorType { get; private set; }
		public string ConnectionString { get; private set; }
		public string ProjectDirectory { get; private set; }

		/// <summary>
		/// This is a public field that starts empty, so any code holding the settings can fill or
		/// replace the list; it is kept apart from the single ConnectorType and ConnectionString.
		/// </summary>
		public List<TransformFileConnectorSetting> TransformFileConnectorSettings = new();

		/// <summary>
		/// No argument is checked. A null projectDirectory makes every path property throw when
		/// read, because Path.Combine rejects null.
		/// </summary>
		public TransformProjectSettings(string projectDirectory, string connectorType, string connectionString)
		{
			ConnectorType = connectorType;
			ConnectionString = connectionString;
			ProjectDirectory = projectDirectory;
		}

		public string PythonDirectoryPath
		{
			get
			{
				return Path.Combine(ProjectDirectory, PythonDirectoryName);
			}
		}

		public string PythonScriptFilePath
		{
			get
			{
				return Path.Combine(PythonDirectoryPath, PythonFileName);
			}
		}

		public string CaseAttributesDirectoryPath
		{
			get
			{
				return Path.Combine(ProjectDirectory, CaseAttributesDirectoryName);
			}
		}

		public string ActivitiesDirectoryPath
		{
			get
			{
				return Path.Combine(ProjectDirectory, ActivitiesDirectoryName);
			}
		}

		/// <summary>
		/// Lies in the Schema subfolder: a project root P gives
		/// P/Schema/DesiredEventLogSchema.json.
		/// </summary>
		public string DesiredEventLogSchemaFilePath
		{
			get
			{
				return Path.Combine(ProjectDirectory, SchemaDirectoryName, DesiredEventLogSchemaFilename);
			}
		}

		public string BuildDirectoryPath
		{
			get
			{
				return Path.Combine(ProjectDirectory, BuildDirectoryName);
			}
		}

		public string MainProjectFilePath
		{
			get
			{
				return Path.Combine(ProjectDirectory, MainProjectFileName);
			}
		}


		/// <summary>
		/// This and the following output paths build on BuildDirectoryPath, so each lies in
		/// P/Build, for example P/Build/TransformOutput.txt.
		/// </summary>
		public string TransformOutputFilePath
		{
			get
			{
				return Path.Combine(BuildDirectoryPath, TransformOutputFileName);
			}
		}

		public string TransformRunsFilePath
		{
			get
			{
				return Path.Combine(BuildDirectoryPath, TransformRunsFileName);
			}
		}

		public string EventLogCsvFilePath
		{
			get
			{
				return Path.Combine(BuildDirectoryPath, EventLogCsvFilename);
			}
		}

		public string EventLogBinaryFilePath
		{
			get
			{
				return Path.Combine(BuildDirectoryPath, EventLogBinaryFilename);
			}
		}

		public string BuildReportFilePath
		{
			get
			{
				return Path.Combine(BuildDirectoryPath, BuildReportFilename);
			}
		}



	}
}
