using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Data access for TblBpmnApproval: submitting diagram revisions for review, recording
/// decisions, withdrawing submissions and listing approvals for a diagram, a tenant or a user.
/// </summary>
public class BpmnApprovalRepository
{
	/// <summary>The four statuses a BPMN approval can hold.</summary>
	public const string StatusPending = "Pending";
	public const string StatusApproved = "Approved";
	public const string StatusRejected = "Rejected";
	public const string StatusWithdrawn = "Withdrawn";

	/// <summary>
	/// The decision values the system accepts, so consumers can reason about decision
	/// semantics without scattering magic strings.
	/// </summary>
	public const string DecisionApproved = "Approved";
	public const string DecisionRequestChanges = "RequestChanges";
	public const string DecisionRejected = "Rejected";

	/// <summary>
	/// The roles that can make a decision on an approval, kept as string constants.
	/// </summary>
	public const string RoleExaminer = "Examiner";
	public const string RoleResponsible = "Responsible";

	protected readonly ValdetorContext Context;

	public BpmnApprovalRepository(ValdetorContext context)
	{
		Context = context;
	}

	/// <summary>
	/// Submits a new approval. The XML revision being approved is snapshotted onto the
	/// row at this point (RevisionNumber + SubmittedByUserId + SubmittedAt).
	///
	/// Does not attach roles, a note, or a due date; see SubmitWithRolesAsync for that.
	/// Returns null on any error.
	/// </summary>
	public async Task<TblBpmnApproval> SubmitAsync(Guid bpmnDiagramId, int revisionNumber, Guid? submittedByUserId, string? comment)
	{
		try
		{
			var approval = new TblBpmnApproval
			{
				BpmnApprovalId = Guid.NewGuid(),
				BpmnDiagramId = bpmnDiagramId,
				RevisionNumber = revisionNumber,
				Status = StatusPending,
				SubmittedAt = DateTime.UtcNow,
				SubmittedByUserId = submittedByUserId,
				Comment = string.IsNullOrWhiteSpace(comment) ? null : comment
			};

			await Context.TblBpmnApprovals.AddAsync(approval);
			await Context.SaveChangesAsync();
			return approval;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return null;
		}
	}

	/// <summary>
	/// Role-aware submit. Requires a non-empty responsibleUserId and a non-empty note.
	/// Returns null on any error.
	///
	/// Examiners and observers are optional — empty lists are valid.
	/// </summary>
	public async Task<TblBpmnApproval> SubmitWithRolesAsync(
		Guid bpmnDiagramId,
		int revisionNumber,
		Guid? submittedByUserId,
		Guid responsibleUserId,
		IReadOnlyList<Guid> examinerUserIds,
		IReadOnlyList<Guid> observerUserIds,
		string note,
		DateTime? dueAt)
	{
		// Checked before the try block, so an empty Responsible or note returns null without
		// touching the database.
		if (responsibleUserId == Guid.Empty)
		{
			Log.Warning("BpmnApprovalRepository.SubmitAsync called without a Responsible");
			return null;
		}
		if (string.IsNullOrWhiteSpace(note))
		{
			Log.Warning("BpmnApprovalRepository.SubmitAsync called without a note");
			return null;
		}

		try
		{
			var approval = new TblBpmnApproval
			{
				BpmnApprovalId = Guid.NewGuid(),
				BpmnDiagramId = bpmnDiagramId,
				RevisionNumber = revisionNumber,
				Status = StatusPending,
				SubmittedAt = DateTime.UtcNow,
				SubmittedByUserId = submittedByUserId,
				ResponsibleUserId = responsibleUserId,
				ExaminerUserIdsJson = SerializeGuidList(examinerUserIds),
				ObserverUserIdsJson = SerializeGuidList(observerUserIds),
				Note = note,
				DueAt = dueAt
			};

			await Context.TblBpmnApprovals.AddAsync(approval);
			await Context.SaveChangesAsync();
			return approval;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return null;
		}
	}

	/// <summary>
	/// Records a decision from an Examiner or the Responsible. Returns a typed result so
	/// the caller can produce different HTTP status codes (200 / 403 / 409 etc.).
	///
	/// Rules:
	///   - deciderRole must be Examiner or Responsible (else InvalidRole)
	///   - decision must be Approved, RequestChanges, or Rejected (else InvalidDecision)
	///   - approval must exist and be pending (else NotPending)
	///   - deciderUserId must be listed on the approval in the corresponding role
	///     (Examiner → in ExaminerUserIdsJson; Responsible → equal to ResponsibleUserId)
	///     else NotAuthorized
	///   - deciderUserId must not have already recorded a decision on the same approval
	///     (else AlreadyDecided)
	///   - any non-Approved decision finalises immediately (Rejected if RequestChanges
	///     or Rejected) regardless of role
	///   - an Approved decision from the Responsible finalises only when all examiners have
	///     approved (including when the examiner list is empty, in which case the
	///     Responsible's approval alone is enough), else ExaminersIncomplete
	///   - an Approved decision from an Examiner is recorded and leaves the approval pending
	/// </summary>
	public async Task<RecordDecisionResult> RecordDecisionAsync(
		Guid bpmnApprovalId,
		Guid deciderUserId,
		string deciderRole,
		string decision,
		string comment)
	{
		if (deciderRole != RoleExaminer && deciderRole != RoleResponsible)
		{
			return RecordDecisionResult.InvalidRole;
		}
		if (decision != DecisionApproved && decision != DecisionRequestChanges && decision != DecisionRejected)
		{
			return RecordDecisionResult.InvalidDecision;
		}

		try
		{
			var approval = await Context.TblBpmnApprovals
				.FirstOrDefaultAsync(tbl_bpmn_approval => tbl_bpmn_approval.BpmnApprovalId == bpmnApprovalId);
			if (approval == null || approval.Status != StatusPending)
			{
				return RecordDecisionResult.NotPending;
			}

			var examinerIds = DeserializeGuidList(approval.ExaminerUserIdsJson);
			// A decider listed both as examiner and as Responsible acts only in the role passed
			// in; the other flag is ignored for this call.
			var isListedExaminer = examinerIds.Contains(deciderUserId);
			var isResponsible = approval.ResponsibleUserId.HasValue && approval.ResponsibleUserId.Value == deciderUserId;
			if (deciderRole == RoleExaminer && !isListedExaminer)
			{
				return RecordDecisionResult.NotAuthorized;
			}
			if (deciderRole == RoleResponsible && !isResponsible)
			{
				return RecordDecisionResult.NotAuthorized;
			}

			var existing = await Context.TblBpmnApprovalDecisions
				.Where(d => d.BpmnApprovalId == bpmnApprovalId)
				.ToListAsync();
			// One decision per user per approval, whatever role was used, so a person holding both
			// roles can act only once.
			if (existing.Any(d => d.DeciderUserId == deciderUserId))
			{
				return RecordDecisionResult.AlreadyDecided;
			}

			// Cascade guard: when the Responsible approves and the examiner list is non-empty,
			// require every examiner to already have recorded an Approved decision.
			if (deciderRole == RoleResponsible && decision == DecisionApproved && examinerIds.Count > 0)
			{
				var approvedExaminers = existing
					.Where(d => d.DeciderRole == RoleExaminer && d.Decision == DecisionApproved)
					.Select(d => d.DeciderUserId)
					.ToHashSet();
				// Only examiners who approved count; an examiner who rejected or asked for changes
				// would already have moved the approval out of Pending.
				var allExaminersApproved = examinerIds.All(e => approvedExaminers.Contains(e));
				if (!allExaminersApproved)
				{
					return RecordDecisionResult.ExaminersIncomplete;
				}
			}

			var row = new TblBpmnApprovalDecision
			{
				BpmnApprovalDecisionId = Guid.NewGuid(),
				BpmnApprovalId = bpmnApprovalId,
				DeciderUserId = deciderUserId,
				DeciderRole = deciderRole,
				Decision = decision,
				Comment = string.IsNullOrWhiteSpace(comment) ? null : comment,
				DecidedAt = DateTime.UtcNow
			};
			await Context.TblBpmnApprovalDecisions.AddAsync(row);

			// Finalisation logic.
			//   - Rejected / RequestChanges (either role): finalises as Rejected.
			//   - Approved from the Responsible: finalises (cascade check ran above).
			//   - Approved from an Examiner: stays pending.
			if (decision == DecisionRequestChanges || decision == DecisionRejected)
			{
				approval.Status = StatusRejected;
				approval.DecidedAt = DateTime.UtcNow;
				approval.DecidedByUserId = deciderUserId;
				// Unlike DecideAsync, a null or blank comment here overwrites the stored one.
				approval.Comment = comment;
			}
			else if (decision == DecisionApproved && deciderRole == RoleResponsible)
			{
				approval.Status = StatusApproved;
				approval.DecidedAt = DateTime.UtcNow;
				approval.DecidedByUserId = deciderUserId;
				approval.Comment = comment;
			}

			// The decision row and the status change are saved in one SaveChanges call, so they
			// persist together or not at all.
			await Context.SaveChangesAsync();
			return RecordDecisionResult.Ok;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return RecordDecisionResult.Error;
		}
	}

	/// <summary>
	/// Submitter-initiated withdrawal of a pending approval. Only succeeds when the
	/// approval is still pending, the caller is the original submitter, and NO
	/// examiner or responsible has yet recorded a decision. Returns false otherwise.
	/// </summary>
	public async Task<bool> RecallAsync(Guid bpmnApprovalId, Guid recallByUserId)
	{
		try
		{
			var approval = await Context.TblBpmnApprovals
				.FirstOrDefaultAsync(a => a.BpmnApprovalId == bpmnApprovalId);
			if (approval == null || approval.Status != StatusPending)
			{
				return false;
			}
			// Approvals submitted without a SubmittedByUserId can never be withdrawn through this
			// method.
			if (!approval.SubmittedByUserId.HasValue || approval.SubmittedByUserId.Value != recallByUserId)
			{
				return false;
			}
			// Any recorded decision blocks withdrawal, including an examiner's Approved that left
			// the approval pending.
			var anyDecision = await Context.TblBpmnApprovalDecisions
				.AnyAsync(d => d.BpmnApprovalId == bpmnApprovalId);
			if (anyDecision)
			{
				return false;
			}

			approval.Status = StatusWithdrawn;
			approval.DecidedAt = DateTime.UtcNow;
			approval.DecidedByUserId = recallByUserId;
			await Context.SaveChangesAsync();
			return true;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return false;
		}
	}

	/// <summary>
	/// Fetches an approval by id. Returns null if not found or on error.
	/// </summary>
	public async Task<TblBpmnApproval> GetByIdAsync(Guid bpmnApprovalId)
	{
		try
		{
			return await Context.TblBpmnApprovals
				.FirstOrDefaultAsync(a => a.BpmnApprovalId == bpmnApprovalId);
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return null;
		}
	}

	/// <summary>
	/// Most recently submitted pending approval for a diagram, or null if the diagram has
	/// no open submission.
	/// </summary>
	public async Task<TblBpmnApproval> GetCurrentPendingAsync(Guid bpmnDiagramId)
	{
		try
		{
			// Several pending approvals can exist for one diagram; only the newest by SubmittedAt
			// is returned.
			return await Context.TblBpmnApprovals
				.Where(a => a.BpmnDiagramId == bpmnDiagramId && a.Status == StatusPending)
				.OrderByDescending(a => a.SubmittedAt)
				.FirstOrDefaultAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return null;
		}
	}

	/// <summary>
	/// Full history for a diagram, newest first by SubmittedAt.
	/// </summary>
	public async Task<List<TblBpmnApproval>> ListByDiagramAsync(Guid bpmnDiagramId)
	{
		try
		{
			return await Context.TblBpmnApprovals
				.Where(a => a.BpmnDiagramId == bpmnDiagramId)
				.OrderByDescending(a => a.SubmittedAt)
				.ToListAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<TblBpmnApproval>();
		}
	}

	/// <summary>
	/// Decisions on one approval in the order they were made, oldest first; empty list on error.
	/// </summary>
	public async Task<List<TblBpmnApprovalDecision>> ListDecisionsAsync(Guid bpmnApprovalId)
	{
		try
		{
			return await Context.TblBpmnApprovalDecisions
				.Where(d => d.BpmnApprovalId == bpmnApprovalId)
				.OrderBy(d => d.DecidedAt)
				.ToListAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<TblBpmnApprovalDecision>();
		}
	}

	/// <summary>
	/// All approvals still awaiting a decision across every diagram owned by the tenant,
	/// joined with their diagram so the UI can render them without extra round-trips.
	/// The optional excludeSubmittedByUserId parameter filters out rows submitted by that user.
	/// The comment shown is the note, falling back to the comment. Ordering is newest-first.
	/// </summary>
	public async Task<List<BpmnPendingApproval>> ListPendingByTenantAsync(Guid tenantId, Guid? excludeSubmittedByUserId = null)
	{
		try
		{
			return await (
				from a in Context.TblBpmnApprovals
				join d in Context.TblBpmnDiagrams on a.BpmnDiagramId equals d.BpmnDiagramId
				where d.TenantId == tenantId && a.Status == StatusPending
					&& (excludeSubmittedByUserId == null || a.SubmittedByUserId != excludeSubmittedByUserId)
				orderby a.SubmittedAt descending
				select new BpmnPendingApproval
				{
					BpmnApprovalId = a.BpmnApprovalId,
					BpmnDiagramId = d.BpmnDiagramId,
					DiagramName = d.Name,
					RevisionNumber = a.RevisionNumber,
					SubmittedAt = a.SubmittedAt,
					SubmittedByUserId = a.SubmittedByUserId,
					Comment = a.Note ?? a.Comment
				}).ToListAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<BpmnPendingApproval>();
		}
	}

	/// <summary>
	/// Sets the final status of a pending approval. Returns false if the row does not exist,
	/// is not pending, or the status value is not recognised. A non-empty comment replaces
	/// the stored one.
	/// </summary>
	public async Task<bool> DecideAsync(Guid bpmnApprovalId, string newStatus, Guid? decidedByUserId, string comment)
	{
		// Pending is not accepted, so this can only close an approval, never reopen one.
		if (newStatus != StatusApproved && newStatus != StatusRejected && newStatus != StatusWithdrawn)
		{
			return false;
		}

		try
		{
			var existing = await Context.TblBpmnApprovals
				.FirstOrDefaultAsync(a => a.BpmnApprovalId == bpmnApprovalId);
			// Each status change first requires Pending, so a decided or withdrawn approval is
			// never changed again.
			if (existing == null || existing.Status != StatusPending)
			{
				return false;
			}

			existing.Status = newStatus;
			existing.DecidedAt = DateTime.UtcNow;
			existing.DecidedByUserId = decidedByUserId;
			// A blank comment keeps whatever comment was stored at submission.
			if (!string.IsNullOrWhiteSpace(comment))
			{
				existing.Comment = comment;
			}
			await Context.SaveChangesAsync();
			return true;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return false;
		}
	}

	/// <summary>
	/// Pending approvals in the tenant on which the given user still has to act. Approvals
	/// the user has already recorded a decision on are skipped. A row appears with the
	/// Examiner role when the user is a listed examiner, otherwise with the Responsible role
	/// when the user is the Responsible and ALL listed examiners have recorded an Approved
	/// decision.
	/// </summary>
	public async Task<List<BpmnInboxRow>> ListAwaitingMyActionAsync(Guid tenantId, Guid userId)
	{
		try
		{
			// Loads every pending approval in the tenant, then filters in memory, because role
			// membership lives in JSON columns the query cannot search.
			var pending = await BasePendingQuery(tenantId).ToListAsync();

			var approvalIds = pending.Select(p => p.BpmnApprovalId).ToList();
			// One query for all decisions on the loaded approvals, grouped per row in memory
			// below.
			var decisions = await Context.TblBpmnApprovalDecisions
				.Where(d => approvalIds.Contains(d.BpmnApprovalId))
				.ToListAsync();

			var rows = new List<BpmnInboxRow>();
			foreach (var p in pending)
			{
				var examinerIds = DeserializeGuidList(p.ExaminerUserIdsJson);
				var rowDecisions = decisions.Where(d => d.BpmnApprovalId == p.BpmnApprovalId).ToList();

				// Nothing left to do for a user who already decided on this approval.
				if (rowDecisions.Any(d => d.DeciderUserId == userId))
				{
					continue;
				}

				var isExaminer = examinerIds.Contains(userId);
				var isResponsible = p.ResponsibleUserId.HasValue && p.ResponsibleUserId.Value == userId;

				// When the user is both a listed examiner and the Responsible, the examiner role
				// wins and the row appears once.
				if (isExaminer)
				{
					rows.Add(ToInboxRow(p, RoleExaminer));
					continue;
				}

				// Responsible surfacing gate: only after every examiner has approved.
				if (isResponsible)
				{
					var approvedExaminers = rowDecisions
						.Where(d => d.DeciderRole == RoleExaminer && d.Decision == DecisionApproved)
						.Select(d => d.DeciderUserId)
						.ToHashSet();
					// All over an empty examiner list is true, so a Responsible with no examiners
					// sees the row at once.
					var allExaminersApproved = examinerIds.All(e => approvedExaminers.Contains(e));
					if (allExaminersApproved)
					{
						rows.Add(ToInboxRow(p, RoleResponsible));
					}
				}
			}
			return rows;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<BpmnInboxRow>();
		}
	}

	/// <summary>
	/// Approvals in the tenant submitted by the user: every pending one, plus those decided
	/// within the last recentDays. Newest submission first.
	/// </summary>
	public async Task<List<BpmnInboxRow>> ListSubmittedByMeAsync(Guid tenantId, Guid userId, int recentDays = 30)
	{
		try
		{
			// Example: recentDays 30 run on the 31st keeps rows decided after the 1st at the same
			// time of day; pending rows are kept regardless of age.
			var threshold = DateTime.UtcNow.AddDays(-recentDays);
			var rows = await (
				from a in Context.TblBpmnApprovals
				join d in Context.TblBpmnDiagrams on a.BpmnDiagramId equals d.BpmnDiagramId
				where d.TenantId == tenantId
					&& a.SubmittedByUserId == userId
					&& (a.Status == StatusPending || (a.DecidedAt != null && a.DecidedAt > threshold))
				orderby a.SubmittedAt descending
				select new { Approval = a, Diagram = d }
			).ToListAsync();
			return rows.Select(r => ToInboxRow(BuildProjection(r.Approval, r.Diagram), null)).ToList();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<BpmnInboxRow>();
		}
	}

	/// <summary>
	/// Approvals in the tenant that were finalised within the last recentDays and that
	/// involve the user as submitter, Responsible, examiner or observer, or on which the
	/// user recorded a decision. Most recently decided first.
	/// </summary>
	public async Task<List<BpmnInboxRow>> ListCompletedAsync(Guid tenantId, Guid userId, int recentDays = 30)
	{
		try
		{
			var threshold = DateTime.UtcNow.AddDays(-recentDays);
			var decided = await (
				from a in Context.TblBpmnApprovals
				join d in Context.TblBpmnDiagrams on a.BpmnDiagramId equals d.BpmnDiagramId
				where d.TenantId == tenantId
					&& a.Status != StatusPending
					&& a.DecidedAt != null
					&& a.DecidedAt > threshold
				orderby a.DecidedAt descending
				select new { Approval = a, Diagram = d }
			).ToListAsync();

			var approvalIds = decided.Select(r => r.Approval.BpmnApprovalId).ToList();
			// Catches users who decided but are no longer found in the stored role lists.
			var decisionedIds = (await Context.TblBpmnApprovalDecisions
				.Where(d => approvalIds.Contains(d.BpmnApprovalId) && d.DeciderUserId == userId)
				.Select(d => d.BpmnApprovalId)
				.ToListAsync())
				.ToHashSet();

			var rows = new List<BpmnInboxRow>();
			foreach (var pair in decided)
			{
				var approval = pair.Approval;
				var examinerIds = DeserializeGuidList(approval.ExaminerUserIdsJson);
				var observerIds = DeserializeGuidList(approval.ObserverUserIdsJson);
				// Submitter, Responsible, examiner or observer all qualify; a matching decision
				// row qualifies on its own.
				var isListed = (approval.SubmittedByUserId.HasValue && approval.SubmittedByUserId.Value == userId)
					|| (approval.ResponsibleUserId.HasValue && approval.ResponsibleUserId.Value == userId)
					|| examinerIds.Contains(userId)
					|| observerIds.Contains(userId);
				if (isListed || decisionedIds.Contains(approval.BpmnApprovalId))
				{
					rows.Add(ToInboxRow(BuildProjection(approval, pair.Diagram), null));
				}
			}
			return rows;
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<BpmnInboxRow>();
		}
	}

	/// <summary>
	/// Everyone who currently belongs to a tenant, with their display name and email.
	/// Used to populate the user pickers in the submission UI. Disabled users are
	/// excluded so the picker doesn't offer people who can't decide any more.
	/// </summary>
	public async Task<List<BpmnTenantUser>> ListTenantUsersAsync(Guid tenantId)
	{
		try
		{
			return await (
				from ut in Context.TblUserTenants
				join u in Context.TblUsers on ut.UserId equals u.UserId
				where ut.TenantId == tenantId && !u.Disabled
				orderby u.DisplayName
				select new BpmnTenantUser
				{
					UserId = u.UserId,
					DisplayName = u.DisplayName,
					Email = u.Emails
				}).ToListAsync();
		}
		catch (Exception exception)
		{
			Log.Error(exception, $"{GetType().Name}::{System.Reflection.MethodInfo.GetCurrentMethod()}");
			return new List<BpmnTenantUser>();
		}
	}

	/// <summary>
	/// Shared pending-in-tenant query, newest submission first; callers apply role checks in
	/// memory.
	/// </summary>
	private IQueryable<BpmnApprovalProjection> BasePendingQuery(Guid tenantId) =>
		from a in Context.TblBpmnApprovals
		join d in Context.TblBpmnDiagrams on a.BpmnDiagramId equals d.BpmnDiagramId
		where d.TenantId == tenantId && a.Status == StatusPending
		orderby a.SubmittedAt descending
		select BuildProjection(a, d);

	/// <summary>
	/// Copies the approval and diagram fields for inbox rows; the role lists stay as JSON here and
	/// are parsed in ToInboxRow.
	/// </summary>
	private static BpmnApprovalProjection BuildProjection(TblBpmnApproval a, TblBpmnDiagram d) => new()
	{
		BpmnApprovalId = a.BpmnApprovalId,
		BpmnDiagramId = a.BpmnDiagramId,
		ProjectId = d.ProjectId,
		DiagramName = d.Name,
		Status = a.Status,
		RevisionNumber = a.RevisionNumber,
		SubmittedAt = a.SubmittedAt,
		SubmittedByUserId = a.SubmittedByUserId,
		DecidedAt = a.DecidedAt,
		DecidedByUserId = a.DecidedByUserId,
		ResponsibleUserId = a.ResponsibleUserId,
		ExaminerUserIdsJson = a.ExaminerUserIdsJson,
		ObserverUserIdsJson = a.ObserverUserIdsJson,
		Note = a.Note,
		DueAt = a.DueAt
	};

	/// <summary>
	/// myRole is Examiner or Responsible for inbox rows and null for sent and completed lists.
	/// </summary>
	private static BpmnInboxRow ToInboxRow(BpmnApprovalProjection p, string? myRole) => new()
	{
		BpmnApprovalId = p.BpmnApprovalId,
		BpmnDiagramId = p.BpmnDiagramId,
		ProjectId = p.ProjectId,
		DiagramName = p.DiagramName,
		Status = p.Status,
		RevisionNumber = p.RevisionNumber,
		SubmittedAt = p.SubmittedAt,
		SubmittedByUserId = p.SubmittedByUserId,
		DecidedAt = p.DecidedAt,
		DecidedByUserId = p.DecidedByUserId,
		ResponsibleUserId = p.ResponsibleUserId,
		ExaminerUserIds = DeserializeGuidList(p.ExaminerUserIdsJson),
		ObserverUserIds = DeserializeGuidList(p.ObserverUserIdsJson),
		Note = p.Note,
		DueAt = p.DueAt,
		MyRole = myRole
	};

	/// <summary>
	/// Serializes a Guid list as a JSON array of lower-case dashed Guid strings.
	/// Returns null for a null or empty list so the column stays NULL and reads
	/// off cleanly as an empty list.
	/// </summary>
	private static string SerializeGuidList(IReadOnlyList<Guid> ids)
	{
		if (ids == null || ids.Count == 0)
		{
			return null;
		}
		// The "D" format writes hyphenated Guids; DeserializeGuidList reads them back with
		// Guid.TryParse.
		return JsonSerializer.Serialize(ids.Select(g => g.ToString("D")));
	}

	/// <summary>
	/// Inverse of SerializeGuidList. Returns an empty list for null / whitespace / parse
	/// errors so the caller doesn't have to null-check on every read.
	/// </summary>
	private static List<Guid> DeserializeGuidList(string json)
	{
		if (string.IsNullOrWhiteSpace(json))
		{
			return new List<Guid>();
		}
		try
		{
			var parsed = JsonSerializer.Deserialize<List<string>>(json) ?? new List<string>();
			return parsed
				.Select(s => Guid.TryParse(s, out var g) ? g : Guid.Empty)
				.Where(g => g != Guid.Empty)
				.ToList();
		}
		catch
		{
			return new List<Guid>();
		}
	}
}
