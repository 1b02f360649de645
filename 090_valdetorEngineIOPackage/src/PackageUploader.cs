using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace valdetor.Engine.IO.Package
{
	/// <summary>
	/// Reads a dataset package: a ZIP file (.zip or .superpackage) holding the event log as a CSV
	/// file with the package's standard columns CaseId, ActivityName, ActivityTime and, when
	/// present, Resource; every other column becomes an attribute. Values are read in the invariant
	/// culture. Rows that cannot be read are skipped and reported as warnings.
	/// </summary>
	public static class PackageUploader
	{
		public const string CaseIdColumn = "CaseId";
		public const string ActivityColumn = "ActivityName";
		public const string TimeColumn = "ActivityTime";
		public const string ResourceColumn = "Resource";

		public static UploadResult Upload(string packageFilename)
		{
			using var stream = File.OpenRead(packageFilename);
			return Read(stream);
		}

		public static Task<UploadResult> UploadFromZipStream(Stream zipStream) => Task.Run(() => Read(zipStream));

		private static UploadResult Read(Stream zipStream)
		{
			ZipArchive archive;
			try
			{
				archive = new ZipArchive(zipStream, ZipArchiveMode.Read, true);
			}
			catch (InvalidDataException)
			{
				return new UploadResult("The package is not a valid ZIP file.");
			}

			using (archive)
			{
				var entry = archive.Entries.FirstOrDefault(e => e.FullName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase));
				if (entry == null)
				{
					return new UploadResult("The package holds no CSV event log.");
				}

				using var csv = new MemoryStream();
				using (var entryStream = entry.Open())
				{
					entryStream.CopyTo(csv);
				}

				csv.Position = 0;
				string header;
				using (var reader = new StreamReader(csv, Encoding.UTF8, true, 1024, true))
				{
					header = reader.ReadLine() ?? string.Empty;
				}
				csv.Position = 0;

				var columns = header.Split(',').Select(c => c.Trim().Trim('"')).ToArray();
				var missing = new[] { CaseIdColumn, ActivityColumn, TimeColumn }.Where(c => !columns.Contains(c)).ToArray();
				if (missing.Length > 0)
				{
					return new UploadResult($"The package's event log lacks the column(s) {string.Join(", ", missing)}.");
				}

				var result = new global::valdetor.Engine.IO.Csv.CsvHelper().ConvertStreamToLog(csv, Encoding.UTF8, ",", CultureInfo.InvariantCulture,
					CaseIdColumn, ActivityColumn, TimeColumn, columns.Contains(ResourceColumn) ? ResourceColumn : null, null, "", false);
				if (result.HasError || result.Log == null)
				{
					return new UploadResult(result.ErrorMessage ?? "The package's event log could not be read.");
				}

				var upload = new UploadResult(result.Log);
				var skipped = result.TypedDataResult?.ErrorRowCount ?? 0;
				if (skipped > 0)
				{
					upload.AddWarningMessage($"{skipped} row(s) of {entry.FullName} could not be read and were skipped.");
				}
				return upload;
			}
		}
	}
}
