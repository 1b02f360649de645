using System.Diagnostics;
using valdetor.Engine.IO.Csv;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Services
{
	/// <summary>
	/// Timing logger for the valdetor Studio upload flow.
	/// Writes timing information to CSV on desktop.
	/// Wire into upload flow events to diagnose performance issues.
	/// </summary>
	public class UploadTimingLogger
	{
		private readonly ILogger<UploadTimingLogger> _logger;
		private readonly Stopwatch _stopwatch = new();
		private readonly List<TimingEntry> _entries = new();
		private string _sessionId = string.Empty;
		private string _datasetName = string.Empty;
		private bool _isSessionActive = false;

		public UploadTimingLogger(ILogger<UploadTimingLogger> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Start a new upload session
		/// </summary>
		public void StartSession(string datasetName)
		{
			// The first 8 hex characters of a new GUID give a short tag for grouping log lines of
			// one session.
			_sessionId = Guid.NewGuid().ToString("N").Substring(0, 8);
			_datasetName = datasetName;
			// Starting a new session drops entries from any earlier one that was never saved.
			_entries.Clear();
			_stopwatch.Restart();
			_isSessionActive = true;

			// Hook up CsvHelperPerformanceLogger to our logger
			EnableEngineLogging();

			Log("SESSION_START", datasetName);
			_logger.LogInformation("[UploadTiming:{SessionId}] Session started for: {DatasetName}", _sessionId, datasetName);
		}

		/// <summary>
		/// Hook up the CsvHelper performance logger to capture all import/parse timings
		/// </summary>
		private void EnableEngineLogging()
		{
			// The engine hooks are static, so they are shared process-wide and the last session to
			// start owns them.
			CsvHelperPerformanceLogger.IsEnabled = true;
			// Set to null while a session runs so engine timings go only to the entries;
			// DisableEngineLogging restores console output.
			CsvHelperPerformanceLogger.LogOutput = null; // Disable console output

			CsvHelperPerformanceLogger.OnPhaseComplete = (phaseName, details, durationMs) =>
			{
				var detailsText = string.IsNullOrEmpty(details) ? $"{durationMs}ms" : $"{durationMs}ms, {details}";
				Log($"ENGINE_{phaseName.ToUpperInvariant()}", detailsText);
			};

			CsvHelperPerformanceLogger.OnSessionEnd = (totalMs, columnCount, rowCount) =>
			{
				Log("ENGINE_TOTAL", $"{totalMs}ms, columns={columnCount}, rows={rowCount}");
			};
		}

		/// <summary>
		/// Unhook from the CsvHelper performance logger
		/// </summary>
		private void DisableEngineLogging()
		{
			CsvHelperPerformanceLogger.IsEnabled = false;
			CsvHelperPerformanceLogger.OnPhaseComplete = null;
			CsvHelperPerformanceLogger.OnSessionEnd = null;
			CsvHelperPerformanceLogger.LogOutput = Console.WriteLine;
		}

		/// <summary>
		/// Log a timing event
		/// </summary>
		public void Log(string eventType, string details = "")
		{
			// Events outside a session are dropped, including engine callbacks that fire after it
			// ends.
			if (!_isSessionActive)
				return;

			var entry = new TimingEntry
			{
				Timestamp = DateTime.Now,
				ElapsedMs = _stopwatch.ElapsedMilliseconds,
				EventType = eventType,
				Details = details
			};

			_entries.Add(entry);
			_logger.LogInformation("[UploadTiming:{SessionId}] +{ElapsedMs}ms {EventType}: {Details}",
				_sessionId, entry.ElapsedMs, eventType, details);
		}

		/// <summary>
		/// Log when a dialog/modal opens
		/// </summary>
		public void LogDialogOpen(string dialogName)
		{
			Log("DIALOG_OPEN", dialogName);
		}

		/// <summary>
		/// Log when a dialog/modal closes
		/// </summary>
		public void LogDialogClose(string dialogName)
		{
			Log("DIALOG_CLOSE", dialogName);
		}

		/// <summary>
		/// Log when status message updates
		/// </summary>
		public void LogStatusUpdate(string status)
		{
			Log("STATUS_UPDATE", status);
		}

		/// <summary>
		/// Log a wizard event
		/// </summary>
		public void LogWizardEvent(string eventName, string details = "")
		{
			Log($"WIZARD_{eventName}", details);
		}

		/// <summary>
		/// Log column detection start
		/// </summary>
		public void LogColumnDetectionStart(string filePath)
		{
			Log("COLUMN_DETECTION_START", Path.GetFileName(filePath));
		}

		/// <summary>
		/// Log column detection end
		/// </summary>
		public void LogColumnDetectionEnd(int columnCount, int rowCount)
		{
			Log("COLUMN_DETECTION_END", $"columns={columnCount}, rows={rowCount}");
		}

		/// <summary>
		/// Log column selection start
		/// </summary>
		public void LogColumnSelectionStart(string method)
		{
			Log("COLUMN_SELECTION_START", method);
		}

		/// <summary>
		/// Log column selection end
		/// </summary>
		public void LogColumnSelectionEnd(int mappedCount)
		{
			Log("COLUMN_SELECTION_END", $"mapped={mappedCount}");
		}

		/// <summary>
		/// Log CSV conversion start
		/// </summary>
		public void LogCsvConversionStart()
		{
			Log("CSV_CONVERSION_START");
		}

		/// <summary>
		/// Log CSV conversion end
		/// </summary>
		public void LogCsvConversionEnd(bool success, string details = "")
		{
			Log("CSV_CONVERSION_END", $"success={success}{(string.IsNullOrEmpty(details) ? "" : ", " + details)}");
		}

		/// <summary>
		/// Log phase start by name
		/// </summary>
		public void LogPhaseStart(string phaseName)
		{
			Log($"PHASE_{phaseName.ToUpperInvariant()}_START");
		}

		/// <summary>
		/// Log phase end by name
		/// </summary>
		public void LogPhaseEnd(string phaseName, string details = "")
		{
			Log($"PHASE_{phaseName.ToUpperInvariant()}_END", details);
		}

		/// <summary>
		/// Log re-analysis trigger
		/// </summary>
		public void LogReanalysis(string settingType, string newValue)
		{
			Log("REANALYSIS", $"{settingType}={newValue}");
		}

		/// <summary>
		/// End session and save timing data to CSV on desktop
		/// </summary>
		public string? EndSessionAndSave()
		{
			if (!_isSessionActive)
				return null;

			// Disable engine logging hooks
			DisableEngineLogging();

			// Logged while the session is still active, otherwise Log would drop it.
			Log("SESSION_END", "Upload complete");
			_isSessionActive = false;
			_stopwatch.Stop();

			try
			{
				// Get desktop path
				var desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				// Local time to the second, so two saves in the same second overwrite one file.
				var fileName = $"upload_timing_{DateTime.Now:yyyyMMdd_HHmmss}.csv";
				var filePath = Path.Combine(desktopPath, fileName);

				// Build CSV content
				var csv = new System.Text.StringBuilder();
				csv.AppendLine("Timestamp,ElapsedMs,EventType,Details");
				foreach (var entry in _entries)
				{
					// Only Details is quoted, and only when it holds a comma; quotes are doubled
					// inside, so "a,b\"c" becomes "\"a,b\"\"c\"". Event types are written
					// unquoted.
					var escapedDetails = entry.Details.Contains(',') ? $"\"{entry.Details.Replace("\"", "\"\"")}\"" : entry.Details;
					csv.AppendLine($"{entry.Timestamp:yyyy-MM-dd HH:mm:ss.fff},{entry.ElapsedMs},{entry.EventType},{escapedDetails}");
				}

				File.WriteAllText(filePath, csv.ToString());
				_logger.LogInformation("[UploadTiming:{SessionId}] Timing log saved to: {FilePath}", _sessionId, filePath);

				return filePath;
			}
			catch (Exception ex)
			{
				// A save failure is logged and returns null; the entries stay in memory until the
				// next StartSession.
				_logger.LogError(ex, "[UploadTiming:{SessionId}] Failed to save timing log", _sessionId);
				return null;
			}
		}

		/// <summary>
		/// Check if a session is currently active
		/// </summary>
		public bool IsSessionActive => _isSessionActive;

		/// <summary>
		/// Get current elapsed time
		/// </summary>
		public long ElapsedMs => _stopwatch.ElapsedMilliseconds;

		/// <summary>
		/// Get all entries for debugging
		/// </summary>
		public IReadOnlyList<TimingEntry> Entries => _entries.AsReadOnly();

		public class TimingEntry
		{
			public DateTime Timestamp { get; set; }
			public long ElapsedMs { get; set; }
			public string EventType { get; set; } = string.Empty;
			public string Details { get; set; } = string.Empty;
		}
	}
}
