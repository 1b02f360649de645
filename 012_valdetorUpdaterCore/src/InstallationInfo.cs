namespace valdetor.Updater.Core
{
	/// <summary>
	/// Represents information about the current installation.
	/// </summary>
	public class InstallationInfo
	{
		/// <summary>
		/// Name of the component (valdetor Loader, valdetor Launcher, etc.).
		/// </summary>
		public string Name { get; set; } = string.Empty;

		/// <summary>
		/// Current version installed.
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Status of the component (Running, Stopped, Not Found, etc.).
		/// </summary>
		public string Status { get; set; } = string.Empty;

		/// <summary>
		/// Installation directory path.
		/// </summary>
		public string Directory { get; set; }

		/// <summary>
		/// Whether the component is installed.
		/// </summary>
		public bool IsInstalled { get; set; }
	}
}
