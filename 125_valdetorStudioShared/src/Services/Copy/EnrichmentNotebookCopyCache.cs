/*
 * Converts enrichment notebooks to and from EnrichmentNotebookCopy snapshots for the base copy
 * cache. Each block is delegated to EnrichmentBlockCopyCache, so blocks inside a notebook map
 * exactly as single-block copies do. Copying walks the notebook's blocks in order into block
 * snapshots. Pasting builds a new notebook and appends the rebuilt blocks in that same order.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Copy;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentNotebookCopyCache : CopySettingsCache<EnrichmentNotebookData>
	{
		private readonly EnrichmentBlockCopyCache _blockCache;

		public EnrichmentNotebookCopyCache(EnrichmentBlockCopyCache blockCache) : base()
		{
			_blockCache = blockCache;
		}

		protected override ICopy CreateCopySettings(string setting)
		{
			return EnrichmentNotebookCopy.LoadFromString(setting);
		}

		protected override EnrichmentNotebookData CreateSettings(string setting)
		{
			var copy = EnrichmentNotebookCopy.LoadFromString(setting);
			return Create(copy);
		}

		protected override string CreateSettings(EnrichmentNotebookData setting)
		{
			return Create(setting).SaveAsString();
		}

		protected override Guid GetKey(EnrichmentNotebookData setting)
		{
			return setting.Notebook.EnrichmentNotebookId;
		}

		/// <summary>
		/// Returns null for a null copy. The new notebook takes only the name and description, each
		/// block gets a new id from the block cache, and any block that comes back null is skipped.
		/// </summary>
		internal EnrichmentNotebookData Create(EnrichmentNotebookCopy copy)
		{
			EnrichmentNotebookData setting = null;

			if (copy != null)
			{
				var notebook = new ValdetorEnrichmentNotebook
				{
					Name = copy.Name,
					Description = copy.Description
				};

				foreach (var block in copy.Blocks)
				{
					var data = _blockCache.Create(block);
					if (data != null)
					{
						notebook.AddLast(data.Block);
					}
				}

				setting = new EnrichmentNotebookData
				{
					Notebook = notebook
				};
			}

			return setting;
		}

		/// <summary>
		/// Blocks are wrapped without tenant or names, so each block snapshot has empty metadata.
		/// The notebook-level metadata holds the Tenant, the enrichment's name and the block count,
		/// e.g. "3" for three blocks.
		/// </summary>
		internal EnrichmentNotebookCopy Create(EnrichmentNotebookData setting)
		{
			var blocks = new List<EnrichmentBlockCopy>();
			foreach (var block in setting.Notebook.Blocks)
			{
				var data = new EnrichmentBlockData()
				{
					Block = block
				};
				blocks.Add(_blockCache.Create(data));
			}
			var copy = new EnrichmentNotebookCopy()
			{
				Id = setting.Notebook.EnrichmentNotebookId,
				Name = setting.Notebook.Name,
				Description = setting.Notebook.Description,
				Blocks = blocks,
				CopiedOn = DateTime.UtcNow,
				Metadata =
				{
					{ "Tenant", setting.Tenant },
					{ "Enrichment", setting.Notebook.Enrichment.Name },
					{ "Block Count", $"{blocks.Count}"}
				}
			};
			return copy;
		}
	}
}
