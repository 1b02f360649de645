/*
 * Manages block templates. Add skips a template whose operator names and settings match an
 * existing row. AddUsingTemplateId skips one whose id already exists. Both return null in that
 * case instead of throwing. Update copies only selected editable fields onto the stored template
 * and saves.
 */
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

public class BlockTemplateRepository : RepositoryPermissioned<TblBlockTemplate>
{
	/// <summary>
	/// Same codes as the matching constants in BlockRepository, without the alert and enrichment
	/// types.
	/// </summary>
	public const int TypeFilterBlock = 1;
	public const int TypeCalculatorBlock = 2;
	public const int TypeDashboardBlock = 3;
	public const int TypeOpportunityBlock = 4;
	public const int TypeDataInsightBlock = 5;
	public const int BufferBlock = 6;

	public BlockTemplateRepository(ValdetorContext context, PermissionProfile permissions)
		: base(context, permissions)
	{
	}

	/// <summary>
	/// Get all templates whose block operator name is one of the given names
	/// </summary>
	public List<TblBlockTemplate> GetRelatedTemplates(string[] operatorNames)
	{
		// Contains over the array becomes a set membership filter, so an empty array yields an
		// empty list.
		var templateBlocks = Context.TblBlockTemplates
			.Where(x => operatorNames.Contains(x.BlockOperatorName))
			.ToList();

		return templateBlocks;
	}

	public IEnumerable<TblBlockTemplate> GetAllTemplates()
	{
		return Context.TblBlockTemplates.ToArray();
	}

	public TblBlockTemplate? GetById(Guid templateId)
	{
		if (Context.TblBlockTemplates == null)
		{
			throw new ArgumentNullException("Context.TblBlockTemplates == null");
		}
		// DbSet.Find checks entities the context already tracks before querying the database, and
		// returns null when no template has the id.
		return Context.TblBlockTemplates.Find(templateId);
	}

	public void Update(TblBlockTemplate templateBlock)
	{
		// An unknown template id makes the method return without saving and without any error.
		var tblBlockTemplate = GetById(templateBlock.BlockTemplateId);

		if (tblBlockTemplate != null)
		{
			// Only these fields are copied. The operator names, CreatedBy and DateCreated of the
			// stored template stay as they were.
			tblBlockTemplate.BlockDescription = templateBlock.BlockDescription;
			tblBlockTemplate.BlockSettings = templateBlock.BlockSettings;
			tblBlockTemplate.BlockTitle = templateBlock.BlockTitle;
			tblBlockTemplate.FormatSettings = templateBlock.FormatSettings;
			tblBlockTemplate.SelectedByDefault = templateBlock.SelectedByDefault;
			tblBlockTemplate.ModifiedBy = templateBlock.ModifiedBy;
			tblBlockTemplate.DateModified = DateTime.UtcNow;

			Context.TblBlockTemplates.Update(tblBlockTemplate);
			// Loads the modifying user onto the tracked entity, not onto the object the caller
			// passed.
			Context.Entry(tblBlockTemplate).Reference(n => n.ModifiedByNavigation).Load();
			Context.SaveChanges();
		}
	}

	public TblBlockTemplate? Add(TblBlockTemplate tblBlockTemplate)
	{
		try
		{
			// Duplicate check: a template with the same block operator name, selector operator
			// name and settings text counts as existing, and null is returned.
			if (Context.TblBlockTemplates.Any(x => x.BlockOperatorName == tblBlockTemplate.BlockOperatorName
			&& x.SelectorOperatorName == tblBlockTemplate.SelectorOperatorName
			&& x.BlockSettings == tblBlockTemplate.BlockSettings))
			{
				return null;
			}

			tblBlockTemplate.DateCreated = DateTime.UtcNow;
			Context.TblBlockTemplates.Add(tblBlockTemplate);
			Context.Entry(tblBlockTemplate).Reference(n => n.CreatedByNavigation).Load();
			Context.SaveChanges();

			return tblBlockTemplate;
		}
		catch (Exception exception)
		{
			Serilog.Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}

	/// <summary>
	/// This is used to Add TemplateBlocks that have already been given an id.
	/// </summary>
	public TblBlockTemplate? AddUsingTemplateId(TblBlockTemplate tblBlockTemplate)
	{
		try
		{
			// The check here is by id only, so two templates with identical content but different
			// ids are both stored.
			if (Context.TblBlockTemplates.Any(x => x.BlockTemplateId == tblBlockTemplate.BlockTemplateId))
			{
				return null;
			}

			tblBlockTemplate.DateCreated = DateTime.UtcNow;
			Context.TblBlockTemplates.Add(tblBlockTemplate);
			Context.Entry(tblBlockTemplate).Reference(n => n.CreatedByNavigation).Load();
			Context.SaveChanges();

			return tblBlockTemplate;
		}
		catch (Exception exception)
		{
			Serilog.Log.Error(exception, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			throw;
		}
	}
}
