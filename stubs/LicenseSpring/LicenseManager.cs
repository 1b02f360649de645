// A stand-in for the LicenseSpring package (licence server client), which no registry serves.
// Only the members this project calls. It always refuses: it holds no licence, and activating
// one (online or offline) fails because there is no licence server to grant it.
using System;

namespace LicenseSpring
{
	/// <summary>Extra settings of the licence client.</summary>
	public class ExtendedOptions
	{
		public bool EnableLogging { get; set; }
	}

	/// <summary>Which product of which company the client licenses.</summary>
	public class Configuration
	{
		public Configuration(string companyId, string publicKey, string productCode, string applicationName, string applicationVersion, ExtendedOptions options)
		{
			CompanyId = companyId;
			PublicKey = publicKey;
			ProductCode = productCode;
			ApplicationName = applicationName;
			ApplicationVersion = applicationVersion;
			Options = options ?? new ExtendedOptions();
		}

		public string CompanyId { get; }

		public string PublicKey { get; }

		public string ProductCode { get; }

		public string ApplicationName { get; }

		public string ApplicationVersion { get; }

		public ExtendedOptions Options { get; }
	}

	public interface ILicenseManager
	{
		string DataLocation { get; set; }

		void Initialize(Configuration configuration, object extendedOptions);

		ILicense CurrentLicense();

		void ReloadLicense();

		ILicense ActivateLicense(LicenseID licenseId);

		ILicense ActivateLicenseOffline(string activationFilePath);

		string GetOfflineActivationFile(LicenseID licenseId, string requestFilePath);

		void ClearLocalStorage();
	}

	/// <summary>The process-wide licence client.</summary>
	public sealed class LicenseManager : ILicenseManager
	{
		private static readonly LicenseManager instance = new LicenseManager();

		private LicenseManager()
		{
		}

		public static LicenseManager GetInstance() => instance;

		public Configuration Configuration { get; private set; }

		public string DataLocation { get; set; }

		public void Initialize(Configuration configuration, object extendedOptions)
		{
			Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
		}

		/// <summary>Always null: no licence can be held without the licence server.</summary>
		public ILicense CurrentLicense() => null;

		/// <summary>Reads the local licence again; there is never one to read.</summary>
		public void ReloadLicense()
		{
			ThrowIfNotInitialized();
		}

		public ILicense ActivateLicense(LicenseID licenseId)
		{
			ThrowIfNotInitialized();
			throw new LicenseSpringException($"Licence {licenseId?.Key} cannot be activated: no licence server is available.");
		}

		public ILicense ActivateLicenseOffline(string activationFilePath)
		{
			ThrowIfNotInitialized();
			throw new LicenseSpringException($"The activation file {activationFilePath} cannot be verified: no licence server key is available.");
		}

		public string GetOfflineActivationFile(LicenseID licenseId, string requestFilePath)
		{
			ThrowIfNotInitialized();
			throw new LicenseSpringException($"No activation request can be made for licence {licenseId?.Key}: no licence server is available.");
		}

		/// <summary>Forgets the local licence state; there is none beyond the settings.</summary>
		public void ClearLocalStorage()
		{
			DataLocation = null;
		}

		private void ThrowIfNotInitialized()
		{
			if (Configuration == null)
			{
				throw new InvalidOperationException("LicenseManager not initialized. Call Initialize() first.");
			}
		}
	}
}
