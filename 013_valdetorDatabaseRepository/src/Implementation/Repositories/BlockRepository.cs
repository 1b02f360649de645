/*
 * Stores and reads notebook blocks through the shared context, where every write saves at once.
 * Add and AddAll stamp the creation time, load the creator navigation and log any failure before
 * rethrowing. CopyBlock builds on Find and Add to clone a block into a notebook. Delete keeps a
 * parent chain linked by moving one child onto the removed block's parent.
 */
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class BlockRepository : RepositoryPermissioned<TblBlock>
{
	/// <summary>
	/// Integer block type codes. BlockTemplateRepository repeats codes 1 to 6 under the same names.
	/// </summary>
	public const int TypeFilterBlock = 1;
	public const int TypeCalculatorBlock = 2;
	public const int TypeDashboardBlock = 3;
	public const int TypeOpportunityBlock = 4;
	public const int TypeDataInsightBlock = 5;
	public const int BufferBlock = 6;
	public const int TypeAlertBlock = 7;
	public const int TypeEnrichmentBlock = 8;

	public BlockRepository(ValdetorContext context, PermissionProfile permissions)
		: base(context, permissions)
	{
	}

	public IEnumerable<TblBlock> GetAll()
	{
		return Context.TblBlocks.ToList();
	}

	public TblBlock SeachBlockByBlockId(Guid blockGuid)
	{
		// Loads the notebook, investigation, project and tenant chain along with the block. It
		// returns null when no block has the id.
		return Context.TblBlocks
				.Include(d => d.CreatedByNavigation)
				.Include(d => d.ModifiedByNavigation)
				.Include(d => d.Notebook)
				.Include(d => d.Notebook.Investigation)
				.Include(d => d.Notebook.Investigation.Project)
				.Include(d => d.Notebook.Investigation.Project.Tenant)
				.Where(p => p.BlockId == blockGuid)
				.Include(x => x.Blocktype)
				.FirstOrDefault();
	}

	public TblBlock? Add(TblBlock tblBlock)
	{
		try
		{
			// The creation time is always set here in UTC, so any value the caller set is
			// overwritten.
			tblBlock.DateCreated = DateTime.UtcNow;
			Context.TblBlocks.Add(tblBlock);
			// Loads the user row that CreatedBy points to, so the returned entity carries its
			// creator.
			Context.Entry(tblBlock).Reference(n => n.CreatedByNavigation).Load();
			Context.SaveChanges();

			return tblBlock;
		}
		catch (Exception exception)
		{
			// The error is logged with the class and method name, then rethrown so the caller
			// still sees it.
			Serilog.Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	public IEnumerable<TblBlock> AddAll(IEnumerable<TblBlock> tblBlocks)
	{
		try
		{
			foreach (var tblBlock in tblBlocks)
			{
				tblBlock.DateCreated = DateTime.UtcNow;
				Context.TblBlocks.Add(tblBlock);
				Context.Entry(tblBlock).Reference(n => n.CreatedByNavigation).Load();
			}

			// One SaveChanges call for the whole batch. Each block still gets its own creation
			// time from the loop.
			Context.SaveChanges();

			return tblBlocks;
		}
		catch (Exception exception)
		{
			Serilog.Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	public TblBlock Find(Guid BlockId)
	{
		return Context.TblBlocks
				.Include(d => d.CreatedByNavigation)
				.Include(d => d.ModifiedByNavigation)
				.Where(p => p.BlockId == BlockId)
				.Include(x => x.Blocktype)
				.FirstOrDefault();
	}

	public TblBlock[] GetNotebookBlocks(Guid notebookId)
	{
		return Context.TblBlocks
			.Include(d => d.CreatedByNavigation)
			.Include(d => d.ModifiedByNavigation)
			.Where(p => p.NotebookId == notebookId)
			.ToArray();
	}

	/// <summary>
	/// Every block of every notebook of the project's investigations.
	/// </summary>
	public TblBlock[] GetBlocksFromProject(Guid projectId)
	{
		// The filter goes through the notebook and investigation navigations. It adds no Include,
		// so creator and modifier users are not requested.
		return Context.TblBlocks
			.Where(p => p.Notebook.Investigation.ProjectId == projectId)
			.ToArray();
	}

	public void Update(TblBlock block)
	{
		// Update marks the whole entity as modified, so every column is written from the passed
		// object.
		Context.TblBlocks.Update(block);
		Context.Entry(block).Reference(n => n.ModifiedByNavigation).Load();
		Context.SaveChanges();
	}

	public void Delete(Guid blockId)
	{
		// Find returns null for an unknown id, which makes the next line throw
		// ArgumentNullException.
		var deleteBlock = Find(blockId);

		ArgumentNullException.ThrowIfNull(deleteBlock, nameof(deleteBlock));

		// Only the first block whose ParentId is the deleted id is re-parented. For example, with
		// A as the parent of B and B as the parent of C, deleting B sets C.ParentId to A.
		var block = FindBlockUsingParentGuid(blockId);
		if (block != null)
			block.ParentId = deleteBlock.ParentId;

		Context.TblBlocks.Remove(deleteBlock);
		Context.SaveChanges();
	}

	public TblBlock? FindBlockUsingParentGuid(Guid blockId)
	{
		return Context.TblBlocks.Where(p => p.ParentId == blockId).FirstOrDefault();
	}

	public TblBlock CopyBlock(Guid sourceBlockId, Guid notebookId, Guid? createdBy, Guid parentId)
	{
		var sourceBlock = Find(sourceBlockId);

		if (sourceBlock == null)
		{
			// A missing source block surfaces as ArgumentNullException named after the local
			// variable.
			throw new ArgumentNullException(nameof(sourceBlock));
		}

		return CopyBlock(sourceBlock, notebookId, createdBy, parentId);
	}

	internal TblBlock CopyBlock(TblBlock tblSourceBlock, Guid notebookId, Guid? createdBy, Guid parentId)
	{
		// The copy gets a fresh id, is never disabled, and records its source in CopiedFromId.
		// Modifier fields are not copied, and Add sets DateCreated.
		var tblNewBlock = new TblBlock
		{
			BlockDescription = tblSourceBlock.BlockDescription,
			BlockId = Guid.NewGuid(),
			BlockOperatorName = tblSourceBlock.BlockOperatorName,
			BlockOutput = tblSourceBlock.BlockOutput,
			BlockSettings = tblSourceBlock.BlockSettings,
			BlockTemplateId = tblSourceBlock.BlockTemplateId,
			BlockTitle = tblSourceBlock.BlockTitle,
			BlocktypeId = tblSourceBlock.BlocktypeId,
			CreatedBy = createdBy,
			Disabled = false,
			DisplaySettings = tblSourceBlock.DisplaySettings,
			ImportanceScore = tblSourceBlock.ImportanceScore,
			ImportanceScoreDefault = tblSourceBlock.ImportanceScoreDefault,
			NotebookId = notebookId,
			ParentId = parentId,
			CopiedFromId = tblSourceBlock.BlockId,
		};
		return Add(tblNewBlock);
	}
}
