using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.SolutionIO.AnalysisTemplates
{
	/// <summary>
	/// Wraps a notebook and its blocks and dashboard as a template; blocks form a chain linked by
	/// ParentId.
	/// </summary>
	public class AnalysisTemplate
	{
		private const int DashboardBlockTypeId = 3;

		public TblNotebook NotebookTemplateIsBasedOn { get; internal set; } = null!;
		public TblBlock[]? NotebookBlocksTemplateIsBasedOn { get; internal set; }
		public TblDashboard? Dashboard { get; internal set; }
		public TblDashboardPanel[]? DashboardPanels { get; internal set; }

		public static bool NameExists(ValdetorInvestigation investigation, string name)
		{
			foreach (var notebook in investigation.NotebookList)
			{
				// Comparison ignores case, so names differing only in case count as duplicates.
				if (string.Equals(notebook.Name, name, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		private List<TblBlock> GetDashboardBlocks(TblBlock[] tblBlocks, TblNotebook notebook)
		{
			// dashboard blocks are of a certain block type
			return tblBlocks.Where(b => b.BlocktypeId == DashboardBlockTypeId).ToList();
		}

		private List<TblBlock> GetOrderedNonDashboardBlocks(TblBlock[] tblBlocks, TblNotebook notebook)
		{
			// get the first block, whose parent is not one of the non-dashboard blocks
			var firstBlock = FindFirstBlock(tblBlocks);
			if (firstBlock == null)
			{
				return new List<TblBlock>();
			}

			// build a sequence of blocks based on the parentID
			var blockSequence = new List<TblBlock>();

			TblBlock? nextBlock = null;
			blockSequence.Add(firstBlock!);	// add the first block to the sequence
			nextBlock = firstBlock;

			// now find the next block until there are no more blocks to add
			while(nextBlock != null)
			{
				// we can use the system.Linq to find the next block
				nextBlock = tblBlocks.Where(p => p.ParentId == nextBlock.BlockId && p.BlocktypeId != DashboardBlockTypeId).FirstOrDefault();
				if (nextBlock != null)
				{
					blockSequence.Add(nextBlock);
				}
			}

			return blockSequence;
		}

		/// <summary>
		/// Returns the first block whose parent is not a non-dashboard block in the array, or null
		/// when every block has such a parent, for example in a cycle.
		/// </summary>
		private TblBlock FindFirstBlock(TblBlock[] tblBlocks)
		{
			foreach(var block in tblBlocks)
			{
				// Dashboard blocks are ignored as parents, so a block under a dashboard block can
				// count as first.
				var found = tblBlocks.Where(p => p.BlockId == block.ParentId && p.BlocktypeId != DashboardBlockTypeId).Any();

				if (found == false)
				{
					return block; // found the first block
				}
			}
			return null!;	// we found no matching block
		}

		Dictionary<Guid, Guid> oldGuidList = new Dictionary<Guid, Guid>();
	}
}
