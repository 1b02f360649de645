// A stand-in for the LicenseSpring package's management API, which no registry serves.
// Only the members this project calls. There is no licence server: every listing finds nothing.
using System;

namespace LicenseSpring
{
	public class ManagementExtendedOptions
	{
		public bool EnableLogging { get; set; }
	}

	public class ManagementConfiguration
	{
		public ManagementConfiguration(string managementKey, ManagementExtendedOptions options)
		{
			ManagementKey = managementKey;
			Options = options ?? new ManagementExtendedOptions();
		}

		public string ManagementKey { get; }

		public ManagementExtendedOptions Options { get; }
	}

	public class ListLicensesRequestDto
	{
		public string LicenseKeyContains { get; set; }
	}

	/// <summary>A licence as the management API lists it.</summary>
	public class License
	{
		public ulong Id { get; set; }

		public bool IsTrial { get; set; }

		public Customer Owner { get; set; }

		public DateTime? ValidityPeriod { get; set; }
	}

	public class LicenseService
	{
		/// <summary>Status code the listing reports when the licence server cannot be reached.</summary>
		public const int StatusUnavailable = 0;

		/// <summary>Finds no licence: there is no licence server to ask.</summary>
		public License[] ListLicenses(ListLicensesRequestDto request, out int statusCode)
		{
			if (request == null)
			{
				throw new ArgumentNullException(nameof(request));
			}

			statusCode = StatusUnavailable;
			return Array.Empty<License>();
		}
	}

	public class ManagementService
	{
		public ManagementService(ManagementConfiguration configuration)
		{
			Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
			LicenseService = new LicenseService();
		}

		public ManagementConfiguration Configuration { get; }

		public LicenseService LicenseService { get; }
	}
}
