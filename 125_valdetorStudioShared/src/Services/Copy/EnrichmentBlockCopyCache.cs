/*
 * Converts live enrichment blocks to and from EnrichmentBlockCopy snapshots for the base copy
 * cache. The string overloads of CreateSettings deserialize or serialize JSON and pass the actual
 * mapping to the two Create methods. The view factory's mapper, looked up by operator name, builds
 * a fresh operator instance when pasting and supplies the block type when copying.
 * EnrichmentNotebookCopyCache calls both Create methods for each block it handles.
 */
using System;
using valdetor.BlockViews;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Copy;

namespace valdetor.Studio.Shared.Services.Copy
{
	public class EnrichmentBlockCopyCache : CopySettingsCache<EnrichmentBlockData>
	{
		private readonly ValdetorViewFactory _viewFactory;

		public EnrichmentBlockCopyCache(ValdetorViewFactory viewFactory) : base()
		{
			_viewFactory = viewFactory;
		}

		protected override ICopy CreateCopySettings(string setting)
		{
			return EnrichmentBlockCopy.LoadFromString(setting);
		}

		protected override EnrichmentBlockData CreateSettings(string setting)
		{
			var copy = EnrichmentBlockCopy.LoadFromString(setting);
			return Create(copy);
		}

		protected override string CreateSettings(EnrichmentBlockData setting)
		{
			return Create(setting).SaveAsString();
		}

		/// <summary>
		/// Entries are keyed by the block's own id, and a block without one throws
		/// ArgumentNullException.
		/// </summary>
		protected override Guid GetKey(EnrichmentBlockData setting)
		{
			ArgumentNullException.ThrowIfNull(setting.Block.EnrichmentBlockId, "setting.Block.EnrichmentBlockId");
			return setting.Block.EnrichmentBlockId.Value;
		}

		/// <summary>
		/// Returns null for a null copy. The rebuilt block gets a new Guid instead of copy.Id, so a
		/// pasted block never shares identity with the block it was copied from.
		/// </summary>
		internal EnrichmentBlockData Create(EnrichmentBlockCopy copy)
		{
			EnrichmentBlockData block = null;

			if (copy != null)
			{
				var mapper = _viewFactory.GetMapper(copy.OperatorName);
				var enrichmentBlock = new EnrichmentBlock()
				{
					EnrichmentBlockId = Guid.NewGuid(),
					Title = copy.Name,
					Description = copy.BlockDescription,
					OperatorName = copy.OperatorName,
					Operator = mapper.CreateInstance() as IEnrichmentOperator
				};
				// Empty settings text leaves the operator exactly as the mapper created it.
				if (!string.IsNullOrEmpty(copy.OperatorSettings))
				{
					enrichmentBlock.Operator.LoadSettingsFromText(copy.OperatorSettings);
				}
				block = new EnrichmentBlockData
				{
					Block = enrichmentBlock
				};
			}
			return block;
		}

		/// <summary>
		/// Metadata keys are added only for non-empty Tenant, Enrichment and Notebook values. A
		/// block wrapped by the notebook cache sets none of these, so its metadata stays empty.
		/// </summary>
		internal EnrichmentBlockCopy Create(EnrichmentBlockData setting)
		{
			ArgumentNullException.ThrowIfNull(setting.Block.EnrichmentBlockId, "setting.Block.EnrichmentBlockId");

			var copy = new EnrichmentBlockCopy()
			{
				Id = setting.Block.EnrichmentBlockId.Value,
				Name = setting.Block.Title,
				BlockDescription = setting.Block.Description
			};
			// The block type is taken from the mapper for the operator instance's own name, while
			// OperatorName below is read from the block itself.
			copy.BlockType = _viewFactory.GetMapper(setting?.Block.Operator?.OperatorName).BlockType;
			copy.OperatorName = setting.Block.OperatorName;
			copy.OperatorSettings = setting.Block.Operator.SaveSettingsToString();
			copy.CopiedOn = DateTime.UtcNow;
			if (!string.IsNullOrEmpty(setting.Tenant))
			{
				copy.Metadata.Add("Tenant", setting.Tenant);
			}
			if (!string.IsNullOrEmpty(setting.Enrichment))
			{
				copy.Metadata.Add("Enrichment", setting.Enrichment);
			}
			if (!string.IsNullOrEmpty(setting.Notebook))
			{
				copy.Metadata.Add("Notebook", setting.Notebook);
			}

			return copy;
		}
	}
}
