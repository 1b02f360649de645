/*
 * Holds a JSON snapshot of a whole enrichment notebook: its name, description, block snapshots in
 * order, and metadata. Conversion uses System.Text.Json.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using valdetor.Shared.Services.Copy;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentNotebookCopy : ICopy
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public IEnumerable<EnrichmentBlockCopy> Blocks { get; set; }

		public DateTime CopiedOn { get; set; }

		public int Version { get; set; }

		public Dictionary<string, string> Metadata { get; set; }

		/// <summary>
		/// Version starts at 1 and Metadata starts empty, while Blocks stays null until it is
		/// assigned.
		/// </summary>
		public EnrichmentNotebookCopy() : base()
		{
			Version = 1;
			Metadata = new Dictionary<string, string>();
		}

		public string SaveAsString()
		{
			return JsonSerializer.Serialize(this);
		}

		public static EnrichmentNotebookCopy LoadFromString(string settings)
		{
			return JsonSerializer.Deserialize<EnrichmentNotebookCopy>(settings);
		}
	}
}
