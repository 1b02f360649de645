/*
 * Lists, finds and creates TLS server certificates in the local machine's Personal (My) store.
 * GetAvailableCertificates returns CertificateInfo snapshots of certificates that are currently
 * valid, have a private key and pass IsValidForServerAuth, with the newest expiry first; ToString
 * lets list controls show these snapshots directly. GetOrCreateLocalhostCertificate reuses the
 * first matching localhost certificate, or else calls CreateSelfSignedCertificate, which adds a
 * new one to the same store. Each public method catches its own exceptions, logs them and returns
 * null or the list built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using valdetor.SuperLogging;

namespace dorroNix;

public static class CertificateHelper
{
	public class CertificateInfo
	{
		public string Thumbprint { get; set; } = string.Empty;

		public string Subject { get; set; } = string.Empty;

		public string FriendlyName { get; set; } = string.Empty;

		public DateTime NotBefore { get; set; }

		public DateTime NotAfter { get; set; }

		public bool HasPrivateKey { get; set; }

		/// <summary>
		/// Example: an empty FriendlyName and Subject "CN=localhost" give "localhost (expires …) -
		/// " followed by the first eight thumbprint characters in upper case. Names over 40
		/// characters are cut to 37 characters plus "...".
		/// </summary>
		public string DisplayName
		{
			get
			{
				string text = (string.IsNullOrEmpty(FriendlyName) ? Subject : FriendlyName);
				if (text.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
				{
					// Only the leading prefix is removed, so a subject like "CN=host, O=Org"
					// becomes "host, O=Org".
					text = text.Substring(3);
				}
				if (text.Length > 40)
				{
					text = text.Substring(0, 37) + "...";
				}
				return $"{text} (expires {NotAfter:yyyy-MM-dd}) - {Thumbprint.Substring(0, 8).ToUpper()}";
			}
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}

	public static List<CertificateInfo> GetAvailableCertificates()
	{
		List<CertificateInfo> certificates = new List<CertificateInfo>();
		try
		{
			using X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			foreach (X509Certificate2 certificate in store.Certificates)
			{
				// X509Certificate2 reports NotBefore and NotAfter in local time, which keeps the
				// comparison with DateTime.Now consistent.
				if (certificate.HasPrivateKey && certificate.NotBefore <= DateTime.Now && certificate.NotAfter >= DateTime.Now && IsValidForServerAuth(certificate))
				{
					certificates.Add(new CertificateInfo
					{
						Thumbprint = certificate.Thumbprint,
						Subject = certificate.Subject,
						FriendlyName = certificate.FriendlyName,
						NotBefore = certificate.NotBefore,
						NotAfter = certificate.NotAfter,
						HasPrivateKey = certificate.HasPrivateKey
					});
				}
			}
			store.Close();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error reading certificates from store");
		}
		// Sorting by expiry, descending, puts the longest-lived certificate first, and the dialog
		// preselects it when no thumbprint matches.
		return (from c in certificates
			orderby c.NotAfter descending
			select c).ToList();
	}

	/// <summary>
	/// Returns true when the certificate has no enhanced key usage extension (unrestricted use) or
	/// when that extension lists the server-authentication OID, and false when the extension exists
	/// without it. Only the first such extension is examined, and any exception counts as valid.
	/// </summary>
	private static bool IsValidForServerAuth(X509Certificate2 cert)
	{
		try
		{
			foreach (X509Extension extension in cert.Extensions)
			{
				X509EnhancedKeyUsageExtension usage = extension as X509EnhancedKeyUsageExtension;
				if (usage != null)
				{
					OidEnumerator enumerator = usage.EnhancedKeyUsages.GetEnumerator();
					while (enumerator.MoveNext())
					{
						Oid current = enumerator.Current;
						if (current.Value == "1.3.6.1.5.5.7.3.1")
						{
							return true;
						}
					}
					return false;
				}
			}
			return true;
		}
		catch
		{
			return true;
		}
	}

	public static string CreateSelfSignedCertificate(string hostname = "localhost", IProgress<string> progress = null)
	{
		try
		{
			if (progress != null)
			{
				progress.Report("Creating self-signed certificate for " + hostname + "...");
			}
			using RSA rsa = RSA.Create(2048);
			CertificateRequest certRequest = new CertificateRequest("CN=" + hostname, rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			certRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(certificateAuthority: false, hasPathLengthConstraint: false, 0, critical: false));
			certRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, critical: false));
			certRequest.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, critical: false));
			SubjectAlternativeNameBuilder sanBuilder = new SubjectAlternativeNameBuilder();
			sanBuilder.AddDnsName(hostname);
			if (hostname.Equals("localhost", StringComparison.OrdinalIgnoreCase))
			{
				sanBuilder.AddIpAddress(IPAddress.Loopback);
				sanBuilder.AddIpAddress(IPAddress.IPv6Loopback);
			}
			certRequest.CertificateExtensions.Add(sanBuilder.Build());
			DateTimeOffset notBefore = DateTimeOffset.UtcNow;
			DateTimeOffset notAfter = notBefore.AddYears(1);
			using X509Certificate2 tempCert = certRequest.CreateSelfSigned(notBefore, notAfter);
			// The PFX round trip with an empty password re-imports the key as persisted and
			// machine-level. The key from CreateSelfSigned is ephemeral and would not remain
			// usable once the certificate is added to the store.
			X509Certificate2 final = new X509Certificate2(tempCert.Export(X509ContentType.Pfx, ""), "", X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
			using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadWrite);
				store.Add(final);
				store.Close();
			}
			if (progress != null)
			{
				progress.Report("Self-signed certificate created: " + final.Thumbprint);
			}
			Log.Information("Created self-signed certificate: " + final.Thumbprint + " for " + hostname);
			return final.Thumbprint;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error creating self-signed certificate");
			if (progress != null)
			{
				progress.Report("ERROR creating certificate: " + ex.Message);
			}
			return null;
		}
	}

	public static string GetOrCreateLocalhostCertificate()
	{
		try
		{
			using (X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
			{
				store.Open(OpenFlags.ReadOnly);
				foreach (X509Certificate2 certificate in store.Certificates)
				{
					// Contains also accepts longer subjects such as "CN=localhost.example", and
					// the first match in store order wins regardless of expiry.
					if (certificate.HasPrivateKey && certificate.NotBefore <= DateTime.Now && certificate.NotAfter >= DateTime.Now && IsValidForServerAuth(certificate) && (certificate.Subject.Contains("CN=localhost", StringComparison.OrdinalIgnoreCase) || certificate.Subject.Equals("CN=localhost", StringComparison.OrdinalIgnoreCase)))
					{
						Log.Information("Found existing localhost certificate: " + certificate.Thumbprint);
						store.Close();
						return certificate.Thumbprint;
					}
				}
				store.Close();
			}
			Log.Information("No existing localhost certificate found, creating new one...");
			// Uses the default hostname localhost, and returns null if creation fails.
			return CreateSelfSignedCertificate();
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error getting or creating localhost certificate");
			return null;
		}
	}

	public static X509Certificate2 GetCertificateByThumbprint(string thumbprint)
	{
		try
		{
			using X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadOnly);
			// validOnly false also returns expired or untrusted certificates, and only the first
			// match is returned.
			X509Certificate2Collection collection = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, validOnly: false);
			store.Close();
			return (collection.Count > 0) ? collection[0] : null;
		}
		catch (Exception ex)
		{
			Log.Error(ex, "Error finding certificate with thumbprint " + thumbprint);
			return null;
		}
	}
}
