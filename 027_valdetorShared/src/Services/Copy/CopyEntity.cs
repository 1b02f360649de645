using System;

namespace valdetor.Shared.Services.Copy
{
	/// <summary>
	/// Enumeration CopyEntity defines the supported element types we can copy from one project and place into another. Not
	/// all elements shown below have a copy function implementation.
	/// </summary>
	[Flags]
	public enum CopyEntity
	{
		/// <summary>
		/// Undefined
		/// </summary>
		Unknown = 0x00,
		/// <summary>
		/// Enrichment
		/// </summary>
		Enrichment = 0x01,
		/// <summary>
		/// Each kind owns a separate bit, so kinds combine: Notebook | NotebookBlock is 0x30.
		/// </summary>
		EnrichmentNotebook = 0x02,
		EnrichmentBlock = 0x04,
		Investigation = 0x08,
		Notebook = 0x10,
		NotebookBlock = 0x20,
		Dashboard = 0x40,
		DatasetPipeline = 0x80
	}
}
