namespace valdetor.Api.Dto.ValdetorPackages
{
	/// <summary>
	/// Describes one project package (.mpz) offered for a new project: the name and description
	/// from its project.mcl, its file name and the file's last write time.
	/// </summary>
	public class ValdetorPackageInfo
	{
		public string PackageName { get; set; }

		public string? Description { get; set; }

		public string PackageFilename { get; set; }

		public DateTime LastModifiedTime { get; set; }
	}
}
