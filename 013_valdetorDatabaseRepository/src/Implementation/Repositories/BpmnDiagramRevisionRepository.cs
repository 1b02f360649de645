/*
 * Stores and reads versioned BPMN diagram XML through the shared ValdetorContext, where each
 * diagram row holds a CurrentRevisionNumber pointer and revision rows hold the XML for each
 * number. Both write paths do the same checks in the same order before writing anything: the XML
 * must be well-formed, the diagram must match both id and tenant, and its LifecycleState must not
 * be Published. AppendNewRevisionAsync adds the next numbered row and moves the pointer.
 * UpdateHeadRevisionAsync rewrites the highest-numbered row in place. Every public method catches
 * its own exceptions, logs them through Serilog, and returns a neutral value (null, 0 or an empty
 * list) instead of throwing.
 */
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public sealed class OverviewModelCounts
	{
		public int TotalModels { get; init; }
		public int DraftModels { get; init; }
		public int PublishedModels { get; init; }
	}

	public sealed class OverviewModelRow
	{
		public Guid BpmnDiagramId { get; init; }
		public Guid ProjectId { get; init; }
		public string ProjectName { get; init; } = string.Empty;
		public string Name { get; init; } = string.Empty;
		public string LifecycleState { get; init; } = string.Empty;
		public DateTime ActivityDate { get; init; }
	}

	public sealed class PublishedDiagramEntry
	{
		public Guid BpmnDiagramId { get; init; }
		public Guid ProjectId { get; init; }
		public string ProjectName { get; init; } = string.Empty;
		public string Name { get; init; } = string.Empty;
		public string? Description { get; init; }
		public int CurrentRevisionNumber { get; init; }
		public Guid? OwnerUserId { get; init; }
		public DateTime? PublishedAt { get; init; }
		public DateTime CreatedAt { get; init; }
	}

/// <summary>
/// Revision reads and writes for BPMN diagrams. The read methods match on diagram id alone, while
/// both write methods also require the tenant id to match the diagram row.
/// </summary>
public class BpmnDiagramRevisionRepository
{
	/// <summary>
	/// Shared with the caller. Tracked changes from one method stay pending until some
	/// SaveChangesAsync call on this context writes them.
	/// </summary>
	protected readonly ValdetorContext Context;

	public BpmnDiagramRevisionRepository(ValdetorContext context)
	{
		this.Context = context;
	}

	/// <summary>Latest BPMN XML for the diagram's HEAD revision, or null when the diagram has no revisions yet.</summary>
	public async Task<string?> GetHeadXmlAsync(Guid bpmnDiagramId)
	{
		try
		{
			// Head means the row with the highest RevisionNumber. With rows numbered 1, 2 and 3,
			// row 3 is returned.
			var head = await this.Context.TblBpmnDiagramRevisions
				.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == bpmnDiagramId)
				.OrderByDescending(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.RevisionNumber)
				.FirstOrDefaultAsync();
			// A null here covers both a diagram with no rows and a head row whose BpmnXml is null.
			return head?.BpmnXml;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			// A failed query and a missing diagram both return null, so callers cannot tell them
			// apart from the result.
			return null;
		}
	}

	/// <summary>
	/// Appends a new revision (next sequential number) and bumps the parent diagram's
	/// CurrentRevisionNumber. Returns the new revision number, or 0 on failure.
	///
	/// This only ever INSERTS a new revision row and edits the parent's pointer/audit fields.
	/// The supplied BPMN document is validated as well-formed XML first; a document that fails
	/// the check is refused (nothing is written, 0 is returned, and a warning is logged).
	/// Published diagrams are refused the same way.
	/// </summary>
	public async Task<int> AppendNewRevisionAsync(Guid bpmnDiagramId, Guid tenantId, string bpmnXml, string? comment, Guid? createdByUserId)
	{
		try
		{
			// Shape guard: never persist a BPMN revision that is not well-formed XML.
			if (!BpmnXmlValidation.IsWellFormedXml(bpmnXml))
			{
				Log.Warning("Refused to append a revision to BPMN diagram {BpmnDiagramId} (tenant {TenantId}): the supplied XML is not well-formed. Nothing was written.", bpmnDiagramId, tenantId);
				return 0;
			}

			var diagram = await this.Context.TblBpmnDiagrams
				.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId &&
					tbl_bpmn_diagram.TenantId == tenantId)
				.FirstOrDefaultAsync();

			if (diagram == null)
			{
				// A wrong tenant for an existing diagram id gives the same 0 as a diagram that
				// does not exist.
				return 0;
			}

			// Published diagrams are read-only: never create a new revision.
			if (string.Equals(diagram.LifecycleState, "Published", StringComparison.OrdinalIgnoreCase))
			{
				Log.Warning("Refused to append a revision to published BPMN diagram {BpmnDiagramId} (tenant {TenantId}); published diagrams are read-only.", bpmnDiagramId, tenantId);
				return 0;
			}

			// Numbering follows the diagram's pointer, not a scan of existing rows. A diagram at 4
			// gets revision 5.
			int nextRevisionNumber = diagram.CurrentRevisionNumber + 1;

			var revision = new TblBpmnDiagramRevision
			{
				BpmnRevisionId = Guid.NewGuid(),
				BpmnDiagramId = bpmnDiagramId,
				RevisionNumber = nextRevisionNumber,
				BpmnXml = bpmnXml,
				Comment = string.IsNullOrWhiteSpace(comment) ? null : comment,
				CreatedAt = DateTime.UtcNow,
				CreatedByUserId = createdByUserId
			};

			// AddAsync only stages the row. Nothing reaches the database until SaveChangesAsync
			// below.
			await this.Context.TblBpmnDiagramRevisions.AddAsync(revision);

			// These edits go to the tracked diagram entity, so they are written in the same
			// SaveChangesAsync call as the new revision row.
			diagram.CurrentRevisionNumber = nextRevisionNumber;
			diagram.DateModified = DateTime.UtcNow;
			diagram.ModifiedByUserId = createdByUserId;

			await this.Context.SaveChangesAsync();
			// A successful append never returns 0, because the pointer is incremented from at
			// least 0. That keeps 0 free as the failure value.
			return nextRevisionNumber;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// UPDATES the CURRENT HEAD revision row in place (its BpmnXml, CreatedAt and
	/// CreatedByUserId) - it never inserts a new row. Adding a numbered revision is done
	/// by <see cref="AppendNewRevisionAsync"/>.
	///
	/// The parent diagram's DateModified / ModifiedByUserId are bumped. CurrentRevisionNumber
	/// is unchanged. Returns the head revision number, or 0 on failure.
	///
	/// If the diagram has no revision row at all yet, returns 0 without creating one.
	///
	/// The supplied BPMN document is validated as well-formed XML first; a document that fails
	/// the check is refused (the stored revision content is left UNCHANGED, 0 is returned, and a
	/// warning is logged). Published diagrams are refused the same way.
	/// </summary>
	public async Task<int> UpdateHeadRevisionAsync(Guid bpmnDiagramId, Guid tenantId, string bpmnXml, Guid? createdByUserId)
	{
		try
		{
			// Shape guard: never overwrite the stored head revision with non-well-formed XML.
			if (!BpmnXmlValidation.IsWellFormedXml(bpmnXml))
			{
				Log.Warning("Refused to overwrite the head revision of BPMN diagram {BpmnDiagramId} (tenant {TenantId}): the supplied XML is not well-formed. The stored revision is unchanged.", bpmnDiagramId, tenantId);
				return 0;
			}

			var diagram = await this.Context.TblBpmnDiagrams
				.Where(tbl_bpmn_diagram => tbl_bpmn_diagram.BpmnDiagramId == bpmnDiagramId &&
					tbl_bpmn_diagram.TenantId == tenantId)
				.FirstOrDefaultAsync();

			if (diagram == null)
			{
				return 0;
			}

			// Published diagrams are read-only: never overwrite the head revision.
			if (string.Equals(diagram.LifecycleState, "Published", StringComparison.OrdinalIgnoreCase))
			{
				Log.Warning("Refused to auto-save (update head revision) on published BPMN diagram {BpmnDiagramId} (tenant {TenantId}); published diagrams are read-only.", bpmnDiagramId, tenantId);
				return 0;
			}

			// The head is chosen by the highest stored RevisionNumber, not by the diagram's
			// CurrentRevisionNumber. The two agree only while every revision goes through
			// AppendNewRevisionAsync.
			var head = await this.Context.TblBpmnDiagramRevisions
				.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == bpmnDiagramId)
				.OrderByDescending(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.RevisionNumber)
				.FirstOrDefaultAsync();

			if (head == null)
			{
				Log.Warning("Auto-save found no head revision for BPMN diagram {BpmnDiagramId} (tenant {TenantId}); nothing to update.", bpmnDiagramId, tenantId);
				return 0;
			}

			head.BpmnXml = bpmnXml;
			// The old XML is lost, and CreatedAt and CreatedByUserId now describe the latest
			// overwrite rather than when the revision was first made.
			head.CreatedAt = DateTime.UtcNow;
			head.CreatedByUserId = createdByUserId;

			diagram.DateModified = DateTime.UtcNow;
			diagram.ModifiedByUserId = createdByUserId;

			await this.Context.SaveChangesAsync();
			// The number stays the same: saving twice over revision 3 returns 3 both times.
			return head.RevisionNumber;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// Full rows including BpmnXml, newest first. A query error and a diagram with no revisions
	/// both yield an empty list.
	/// </summary>
	public async Task<List<TblBpmnDiagramRevision>> ListByDiagramAsync(Guid bpmnDiagramId)
	{
		try
		{
			var records = await this.Context.TblBpmnDiagramRevisions
				.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == bpmnDiagramId)
				.OrderByDescending(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.RevisionNumber)
				.ToListAsync();
			return records;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return new List<TblBpmnDiagramRevision>();
		}
	}

	/// <summary>
	/// Lightweight (BpmnXml excluded) revision metadata. Newest first.
	/// </summary>
	public async Task<List<BpmnRevisionMetadata>> ListMetadataByDiagramAsync(Guid bpmnDiagramId)
	{
		try
		{
			// The Select projection means only the four listed columns are read, so BpmnXml is
			// never fetched from the database.
			var records = await this.Context.TblBpmnDiagramRevisions
				.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == bpmnDiagramId)
				.OrderByDescending(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.RevisionNumber)
				.Select(tbl_bpmn_diagram_revision => new BpmnRevisionMetadata
				{
					RevisionNumber = tbl_bpmn_diagram_revision.RevisionNumber,
					Comment = tbl_bpmn_diagram_revision.Comment,
					CreatedAt = tbl_bpmn_diagram_revision.CreatedAt,
					CreatedByUserId = tbl_bpmn_diagram_revision.CreatedByUserId
				})
				.ToListAsync();
			return records;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return new List<BpmnRevisionMetadata>();
		}
	}

	/// <summary>The full revision row (including BpmnXml) for a given revision number, or null.</summary>
	public async Task<TblBpmnDiagramRevision?> GetByNumberAsync(Guid bpmnDiagramId, int revisionNumber)
	{
		try
		{
			// Selects on diagram id and number together. A number that was never appended, such as
			// 0, gives null.
			var record = await this.Context.TblBpmnDiagramRevisions
				.Where(tbl_bpmn_diagram_revision => tbl_bpmn_diagram_revision.BpmnDiagramId == bpmnDiagramId &&
					tbl_bpmn_diagram_revision.RevisionNumber == revisionNumber)
				.FirstOrDefaultAsync();
			return record;
		}
		catch (Exception e)
		{
			Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return null;
		}
	}
}

/// <summary>Lightweight revision metadata - <c>BpmnXml</c> excluded.</summary>
public class BpmnRevisionMetadata
{
	/// <summary>
	/// Values copied from the revision row by the projection in ListMetadataByDiagramAsync.
	/// </summary>
	public int RevisionNumber { get; set; }
	public string? Comment { get; set; }
	public DateTime CreatedAt { get; set; }
	public Guid? CreatedByUserId { get; set; }
}

/// <summary>
/// Shape validation for persisted BPMN revision documents: a revision's BPMN XML must be
/// well-formed before it is written to the repository.
/// </summary>
public static class BpmnXmlValidation
{
	/// <summary>
	/// True when <paramref name="bpmnXml"/> is non-blank and parses as an XML document.
	/// False for null/empty/whitespace or text that fails XML parsing.
	/// </summary>
	public static bool IsWellFormedXml(string? bpmnXml)
	{
		// Blank input is rejected before parsing, so an empty or whitespace string counts as
		// malformed.
		if (string.IsNullOrWhiteSpace(bpmnXml))
		{
			return false;
		}

		try
		{
			// The parsed document is thrown away. Only well-formedness is checked, so any
			// well-formed XML passes, BPMN or not.
			System.Xml.Linq.XDocument.Parse(bpmnXml);
			return true;
		}
		catch (System.Xml.XmlException)
		{
			// Only XmlException is treated as malformed. Any other exception propagates to the
			// caller, where the repository methods' own catch blocks turn it into 0.
			return false;
		}
	}
}
}
