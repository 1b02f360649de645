using System.Diagnostics;

namespace valdetor.Engine.IO.Csv
{
	/// <summary>
	/// Times the phases of a CSV import. While IsEnabled is set, each ended phase goes to
	/// OnPhaseComplete (name, details, milliseconds) and as a line to LogOutput (the console
	/// unless a host replaces or clears it).
	/// </summary>
	public class CsvHelperPerformanceLogger
	{
		public static bool IsEnabled { get; set; }

		public static Action<string>? LogOutput { get; set; } = Console.WriteLine;

		public static Action<string, string, long>? OnPhaseComplete { get; set; }

		public static Action<long, int, int>? OnSessionEnd { get; set; }

		private readonly Stopwatch phaseWatch = new Stopwatch();
		private string phaseName = string.Empty;

		public void StartPhase(string name)
		{
			phaseName = name;
			phaseWatch.Restart();
		}

		public void EndPhase(string? details = null)
		{
			phaseWatch.Stop();
			if (!IsEnabled)
				return;
			long elapsed = phaseWatch.ElapsedMilliseconds;
			OnPhaseComplete?.Invoke(phaseName, details ?? string.Empty, elapsed);
			LogOutput?.Invoke(string.IsNullOrEmpty(details) ? $"[CsvHelper] {phaseName}: {elapsed} ms" : $"[CsvHelper] {phaseName}: {elapsed} ms, {details}");
		}
	}
}
