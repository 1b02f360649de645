/*
 * Detects whether the website and the Windows service are installed, finds each one's directory
 * and file version, and builds a text status report from the results. DiscoverAllInstallations
 * runs both checks. Each check asks a helper whether the site or service exists, then passes the
 * directory it finds to GetVersionFromDirectory. That method probes files through
 * GetVersionFromExecutable. FormatInstallationSummary turns the resulting list into the report,
 * and it needs no shared state beyond that list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using valdetor.Updater.Core;
using valdetor.SuperLogging;

namespace dorroNix
{
	public class DirectoryDiscovery
	{
		/// <summary>
		/// Returns exactly two entries, website first and service second, and adds both whether or
		/// not they are installed, so the summary's installed count is always out of two.
		/// </summary>
		public static List<InstallationInfo> DiscoverAllInstallations()
		{
			var installations = new List<InstallationInfo>();

			// Check cyraNex Enterprise (Website)
			var studioInfo = CheckCyraNexEnterprise();
			installations.Add( studioInfo );

			// Check cyraNex Service
			var serviceInfo = CheckSolvoVex();
			installations.Add( serviceInfo );

			return installations;
		}

		private static InstallationInfo CheckCyraNexEnterprise()
		{
			var info = new InstallationInfo
			{
				Name = "cyraNex Enterprise (Website)"
			};

			// Any helper exception is caught here, so one failed check cannot stop the other check
			// from running.
			try
			{
				if ( SiteMaintenanceHelper.DoesSitePathExist( "cyraNex" ) )
				{
					// Get the IIS site physical path
					info.Directory = SiteMaintenanceHelper.GetApplicationPhysicalPath( "cyraNex" );
					// IsInstalled stays true even when no path comes back, because the site itself
					// exists. In that case Version stays unset, and the summary prints no version
					// line.
					info.IsInstalled = true;

					if ( info.Directory != null )
					{
						info.Version = GetVersionFromDirectory( info.Directory );
						info.Status = $"Installed - {info.Directory}";
					}
					else
					{
						info.Status = "IIS site exists but path not found";
					}
				}
				else
				{
					info.IsInstalled = false;
					info.Status = "Not installed (IIS site not found)";
				}
			}
			catch ( Exception ex )
			{
				info.IsInstalled = false;
				info.Status = $"Error checking installation: {ex.Message}";
				Log.Error( ex, "Error checking cyraNex Enterprise installation" );
			}

			return info;
		}

		private static InstallationInfo CheckSolvoVex()
		{
			var info = new InstallationInfo
			{
				Name = "cyraNex Service"
			};

			try
			{
				// Mirrors the website check, so the service also counts as installed without a
				// directory.
				if ( WindowsServiceHelper.DoesServicePathExist( "solvoVex" ) )
				{
					info.Directory = WindowsServiceHelper.GetServiceDirectory( "solvoVex" );
					info.IsInstalled = true;

					if ( info.Directory != null )
					{
						info.Version = GetVersionFromDirectory( info.Directory );
						info.Status = $"Installed - {info.Directory}";
					}
					else
					{
						info.Status = "Service exists but directory not found";
					}
				}
				else
				{
					info.IsInstalled = false;
					info.Status = "Not installed (Windows service not found)";
				}
			}
			catch ( Exception ex )
			{
				info.IsInstalled = false;
				info.Status = $"Error checking service: {ex.Message}";
				Log.Error( ex, "Error checking cyraNex Service installation" );
			}

			return info;
		}

		/// <summary>
		/// Returns "Unknown" or "Error reading version" rather than null. Once a directory is
		/// found, Version is therefore always a non-empty string, and these text markers take part
		/// in the summary's version comparison like real versions.
		/// </summary>
		private static string? GetVersionFromDirectory( string directory )
		{
			try
			{
				// Try to get version from main assemblies
				var versionFiles = new[]
				{
					Path.Combine( directory, "valdetor.Studio.Helpers.dll" ),
					Path.Combine( directory, "valdetor.Studio.Website.dll" ),
					Path.Combine( directory, "solvoVex.exe" ),
					Path.Combine( directory, "valdetor.Api.dll" ),
					Path.Combine( directory, "valdetor.Studio.Api.dll" )
				};

				foreach ( var file in versionFiles )
				{
					if ( File.Exists( file ) )
					{
						var version = GetVersionFromExecutable( file );
						if ( !string.IsNullOrEmpty( version ) )
						{
							return version;
						}
					}
				}

				// Try any valdetor-related DLL or EXE files
				var allValdetorFiles = Directory.GetFiles( directory, "valdetor*.dll" )
					.Concat( Directory.GetFiles( directory, "valdetor*.exe" ) )
					.Concat( Directory.GetFiles( directory, "*valdetor*.dll" ) )
					.Concat( Directory.GetFiles( directory, "*valdetor*.exe" ) )
					.Distinct();

				foreach ( var file in allValdetorFiles )
				{
					var version = GetVersionFromExecutable( file );
					if ( !string.IsNullOrEmpty( version ) && version != "1.0.0.0" )
					{
						return version;
					}
				}

				return "Unknown";
			}
			catch ( Exception ex )
			{
				Log.Error( ex, $"Error getting version from directory: {directory}" );
				return "Error reading version";
			}
		}

		private static string? GetVersionFromExecutable( string filePath )
		{
			try
			{
				if ( File.Exists( filePath ) )
				{
					var versionInfo = FileVersionInfo.GetVersionInfo( filePath );
					// FileVersion is preferred, and ProductVersion is used only when FileVersion
					// is null. A missing file or a read error yields null, which the caller skips.
					return versionInfo.FileVersion ?? versionInfo.ProductVersion;
				}
				return null;
			}
			catch ( Exception ex )
			{
				Log.Error( ex, $"Error getting version from file: {filePath}" );
				return null;
			}
		}

		public static string FormatInstallationSummary( List<InstallationInfo> installations )
		{
			var summary = new StringBuilder();

			summary.AppendLine( "=== valdetor Installation Status ===" );
			summary.AppendLine( $"Scan completed: {DateTime.Now:yyyy-MM-dd HH:mm:ss}" );
			summary.AppendLine();

			foreach ( var installation in installations )
			{
				summary.AppendLine( $"\u2022 {installation.Name}" );
				summary.AppendLine( $"  Status: {installation.Status}" );
				if ( installation.IsInstalled && !string.IsNullOrEmpty( installation.Version ) )
				{
					summary.AppendLine( $"  Version: {installation.Version}" );
				}
				summary.AppendLine();
			}

			// Check for version consistency
			var installedVersions = installations
				.Where( i => i.IsInstalled && !string.IsNullOrEmpty( i.Version ) )
				.Select( i => i.Version )
				.Distinct()
				.ToList();

			if ( installedVersions.Count == 1 )
			{
				summary.AppendLine( $"All components running version: {installedVersions.First()}" );
			}
			else if ( installedVersions.Count > 1 )
			{
				summary.AppendLine( "WARNING: Components have different versions installed" );
			}

			// For example, with one of two entries installed, neither the all nor the none branch
			// matches, so the report reads "1 of 2 components installed".
			var installedCount = installations.Count( i => i.IsInstalled );
			if ( installedCount == installations.Count )
			{
				summary.AppendLine( "Ready for updates - all components installed" );
			}
			else if ( installedCount == 0 )
			{
				summary.AppendLine( "No valdetor components found - please install cyraNex first" );
			}
			else
			{
				summary.AppendLine( $"Partial installation detected - {installedCount} of {installations.Count} components installed" );
			}

			return summary.ToString();
		}
	}
}
