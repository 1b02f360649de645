/*
 * Holds a JSON snapshot of one enrichment block. The snapshot stores the block's name, description
 * and type, its operator name, its operator settings as text, and metadata. Conversion uses
 * System.Text.Json over the public properties.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using valdetor.Shared.Services.Copy;
using valdetor.Studio.Types;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentBlockCopy : ICopy
	{
		public Guid Id { get; set; }

		public string Name { get; set; }

		public string BlockDescription { get; set; }

		public EBlockType BlockType { get; set; }

		public string OperatorName { get; set; }

		public string OperatorSettings { get; set; }

		public DateTime CopiedOn { get; set; }

		public int Version { get; set; }

		public Dictionary<string, string> Metadata { get; set; }

		/// <summary>
		/// Version starts at 1 and Metadata starts as an empty dictionary, so a new copy can take
		/// metadata entries at once.
		/// </summary>
		public EnrichmentBlockCopy() : base()
		{
			Version = 1;
			Metadata = new Dictionary<string, string>();
		}

		public string SaveAsString()
		{
			return JsonSerializer.Serialize(this);
		}

		public static EnrichmentBlockCopy LoadFromString(string settings)
		{
			return JsonSerializer.Deserialize<EnrichmentBlockCopy>(settings);
		}
	}
}
