/*
 * Holds the outcome of a license check: a success flag, an optional message, and the license key
 * and type when they are set.
 */
using LicenseSpring;

namespace valdetor.Engine.Licensing
{
	public class LicenseCheckResult
	{
		/// <summary>
		/// The setters are internal, so only code in this assembly can fill these in after
		/// construction.
		/// </summary>
		public bool Success { get; internal set; }
		public string Message { get; internal set; }
		public string LicenseKey { get; internal set; }
		public LicenseType? LicenseType { get; internal set; }

		public LicenseCheckResult(bool success)
		{
			this.Success = success;
		}

		public LicenseCheckResult(bool success, string message)
		{
			this.Success = success;
			this.Message = message;
		}
	}
}
