// A stand-in for the LicenseSpring package (licence server client), which no registry serves.
// Only the members this project calls. There is no licence server behind it: no licence is ever
// held, activated or found, so every check that needs one fails.
using System;

namespace LicenseSpring
{
	/// <summary>The kind of a licence.</summary>
	public enum LicenseType
	{
		Perpetual,
		TimeLimited,
		Subscription,
		Consumption,
	}

	/// <summary>A feature a licence grants, by name.</summary>
	public class LicenseFeature
	{
		public string Name { get; set; }
	}

	/// <summary>A name/value field set on a licence on the server.</summary>
	public class CustomField
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}

	/// <summary>The customer a licence belongs to.</summary>
	public class Customer
	{
		public string Email { get; set; }
	}

	/// <summary>A licence held on this machine. The stand-in never produces one.</summary>
	public interface ILicense
	{
		string Key();

		Customer Owner();

		bool IsValid();

		LicenseType Type();

		CustomField[] CustomFields();

		LicenseFeature[] Features();

		DateTime? ValidityPeriod();

		int DaysPassedSinceLastCheck();

		DateTime LastCheckDate();

		bool IsOfflineActivated();

		void Check(object installFile, bool includeExpiredFeatures);

		void LocalCheck();

		bool UpdateOffline(string refreshFilePath);

		string DeactivateOffline(string requestFilePath);
	}

	/// <summary>A licence key as the server identifies it.</summary>
	public sealed class LicenseID
	{
		private LicenseID(string key)
		{
			Key = key;
		}

		public string Key { get; }

		public static LicenseID FromKey(string key)
		{
			if (string.IsNullOrWhiteSpace(key))
			{
				throw new ArgumentException("A licence key is required.", nameof(key));
			}

			return new LicenseID(key.Trim());
		}
	}

	/// <summary>Thrown for every request that would need the licence server.</summary>
	public class LicenseSpringException : Exception
	{
		public LicenseSpringException(string message) : base(message)
		{
		}
	}
}
