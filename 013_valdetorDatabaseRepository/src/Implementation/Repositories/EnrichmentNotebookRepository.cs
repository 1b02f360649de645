/*
 * Manages the notebooks of an enrichment and copies them, with their blocks, into another
 * enrichment. Notebooks are ordered by a decimal NotebookOrder. A copied notebook is appended
 * after the current last one in the target, under a name made unique within that target. Copying a
 * notebook saves the new notebook first, then hands each source block to an
 * EnrichmentBlockRepository built on the same context and permissions, which appends the block to
 * the new notebook. Every add saves at once, so rows written before an exception stay in the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class EnrichmentNotebookRepository : RepositoryPermissioned<TblEnrichmentNotebook>
	{
		public EnrichmentNotebookRepository(ValdetorContext context, PermissionProfile permissions) : base(context, permissions)
		{
		}

		public TblEnrichmentNotebook Get(Guid enrichmentNotebookId)
		{
			return Context.TblEnrichmentNotebooks.FirstOrDefault(p => p.EnrichmentNotebookId == enrichmentNotebookId);
		}

		public TblEnrichmentNotebook[] GetAllEnrichmentNotebooksInOrder(Guid enrichmentId)
		{
			// The filter runs in the database; the sort by NotebookOrder runs in memory after
			// AsEnumerable.
			var p = Context.TblEnrichmentNotebooks.Where(p => p.EnrichmentId == enrichmentId).AsEnumerable().OrderBy(p =>p.NotebookOrder);
			var e = p.ToArray();

			return e;
		}

		public TblEnrichmentNotebook Add(TblEnrichmentNotebook tblEnrichmentNotebook)
		{
			this.Context.TblEnrichmentNotebooks.Add(tblEnrichmentNotebook);
			this.Context.SaveChanges();
			return tblEnrichmentNotebook;
		}

		public void Update(TblEnrichmentNotebook notebook)
		{
			// Update attaches the notebook and marks it modified, so every column is written on
			// save, not only the changed ones.
			this.Context.TblEnrichmentNotebooks.Update(notebook);

			// Load the ModifiedByNavigation navigation property to ensure FK constraint is satisfied
			this.Context.Entry(notebook).Reference(n => n.ModifiedByNavigation).Load();

			this.Context.SaveChanges();
		}

		public void Remove(TblEnrichmentNotebook notebook)
		{
			this.Context.TblEnrichmentNotebooks.Remove(notebook);
			this.Context.SaveChanges();
		}

		/// <summary>
		/// Copy all the notebooks from one enrichment to another enrichment along with all the blocks
		/// </summary>
		/// <param name="sourceEnrichmentId"></param>
		/// <param name="targetEnrichmentId"></param>
		/// <param name="createdBy"></param>
		/// <returns></returns>
		public IEnumerable<TblEnrichmentNotebook> CopyEnrichmentNotebooks(Guid sourceEnrichmentId, Guid targetEnrichmentId, Guid? createdBy, bool includeEngineGenerated = true)
		{
			var result = new List<TblEnrichmentNotebook>();
			var notebooks = GetAllEnrichmentNotebooksInOrder(sourceEnrichmentId);
			if (!includeEngineGenerated)
			{
				// Drops notebooks flagged EngineGenerated before copying; the rest keep their
				// source order.
				notebooks = notebooks.Where(n => !n.EngineGenerated).ToArray();
			}
			foreach (var notebook in notebooks)
			{
				// Each copy is appended after the target's current last notebook, so the copies
				// land in the same relative order as the source.
				var newNotebook = CopyEnrichmentNotebook(notebook.EnrichmentNotebookId, targetEnrichmentId, createdBy);
				if (newNotebook != null)
					result.Add(newNotebook);
			}
			return result;
		}

		/// <summary>
		/// Copies enrichment notebook and its blocks
		/// </summary>
		/// <param name="enrichmentNotebookId"></param>
		/// <param name="targetEnrichmentId"></param>
		/// <param name="createdBy"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="ArgumentException"></exception>
		public TblEnrichmentNotebook CopyEnrichmentNotebook(Guid enrichmentNotebookId, Guid targetEnrichmentId, Guid? createdBy)
		{
			if (Context.TblEnrichmentNotebooks == null)
				throw new ArgumentNullException("Context.TblEnrichmentNotebooks == null");
			if (Permissions == null)
				throw new ArgumentNullException("Permissions == null");

			var tblSourceNotebook = Context.TblEnrichmentNotebooks.FirstOrDefault(p => p.EnrichmentNotebookId == enrichmentNotebookId);
			if (tblSourceNotebook == null)
				throw new ArgumentException("tblSourceNotebook == null");

			// Example: if the target already has "Report" and "Report (1)", the copy is named
			// "Report (2)".
			var name = CreateUniqueNotebookName(tblSourceNotebook.Name, targetEnrichmentId);

			var notebookOrder = GenerateNewOrderAtEnd(targetEnrichmentId);
			var tblNotebook = new TblEnrichmentNotebook
			{
				EnrichmentNotebookId = Guid.NewGuid(),
				EnrichmentId = targetEnrichmentId,
				Name = name,
				Description = tblSourceNotebook.Description,
				CreatedBy = createdBy,
				NotebookType = tblSourceNotebook.NotebookType,
				NotebookOrder = notebookOrder,
				EngineGenerated = tblSourceNotebook.EngineGenerated,
				CopiedFromId = tblSourceNotebook.EnrichmentNotebookId,
			};

			// Add saves immediately, so the new notebook row exists before the blocks that point
			// to it are inserted.
			Add(tblNotebook);

			// Copy the blocks
			var tblSourceBlocks = Context.TblEnrichmentBlocks.Where(p => p.EnrichmentNotebookId == tblSourceNotebook.EnrichmentNotebookId)
				.AsEnumerable().OrderBy(p => p.BlockOrder).ToArray();
			var enrichmentBlockRepository = new EnrichmentBlockRepository(Context, Permissions);
			if (tblSourceBlocks != null)
			{
				foreach (var sourceBlock in tblSourceBlocks)
				{
					// The new notebook starts empty, so the first copied block gets order 10000,
					// the next 20000, and so on, which keeps the source block order.
					enrichmentBlockRepository.CopyBlock(sourceBlock, tblNotebook.EnrichmentNotebookId, createdBy);
				}
			}

			return tblNotebook;
		}

		/// <summary>
		/// Create a unique notebook name by adding a number to the name if the name already exists
		/// </summary>
		/// <param name="name"></param>
		/// <param name="targetEnrichmentId"></param>
		/// <returns></returns>
		private string CreateUniqueNotebookName(string name, Guid targetEnrichmentId)
		{
			var existingNames = Context.TblEnrichmentNotebooks
				.Where(p => p.EnrichmentId == targetEnrichmentId)
				.Select(p => p.Name);

			var newName = name;
			var index = 1;

			// existingNames is a query, so each Contains check goes to the database. The suffix
			// counts up from 1 and is always added to the original name, never to an already
			// suffixed one.
			while (existingNames.Contains(newName))
			{
				newName = $"{name} ({index})";
				index++;
			}

			return newName;
		}

		/// <summary>
		/// Places a notebook after the highest existing order: orders 10000 and 25000 give 35000,
		/// and an enrichment with no notebooks gives 10000.
		/// </summary>
		private decimal GenerateNewOrderAtEnd(Guid enrichmentId)
		{
			var orderArray = Context.TblEnrichmentNotebooks.Where(p => p.EnrichmentId == enrichmentId).Select(p => p.NotebookOrder)
				.AsEnumerable().OrderBy(p => p).ToArray();

			if (orderArray.Length > 0)
				return orderArray[orderArray.Length - 1] + 10000;

			return 10000;
		}
	}
}
