using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using valdetor.DatabaseRepository.Models;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories;

/// <summary>
/// Review comments on a BPMN diagram. Every query is scoped to the diagram id, so a comment is only reachable
/// through its own diagram. Replies are one level deep - AddReplyAsync enforces it.
/// </summary>
public class BpmnCommentRepository
{
	protected readonly ValdetorContext Context;

	public BpmnCommentRepository(ValdetorContext context)
	{
		Context = context;
	}

	/// <summary>All comments (top-level and replies) for the diagram, oldest-first.</summary>
	public async Task<List<TblBpmnComment>> ListByDiagramAsync(Guid bpmnDiagramId)
	{
		try
		{
			// Comments are ordered by creation time, so replies sit after their parent but
			// interleave with other top-level threads; callers must group them by ParentCommentId.
			return await Context.TblBpmnComments
				.Where(tbl_bpmn_comment => tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId)
				.OrderBy(tbl_bpmn_comment => tbl_bpmn_comment.DateCreated)
				.ToListAsync();
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return new List<TblBpmnComment>();
		}
	}

	/// <summary>Comment count for the diagram.</summary>
	public async Task<int> GetCountByDiagramAsync(Guid bpmnDiagramId)
	{
		try
		{
			return await Context.TblBpmnComments
				.CountAsync(tbl_bpmn_comment => tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId);
		}
		catch (Exception ex)
		{
			// A failed count reads as zero comments rather than surfacing the error.
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return 0;
		}
	}

	/// <summary>
	/// Create a top-level comment (ParentCommentId null, ElementId null).
	/// </summary>
	public async Task<TblBpmnComment> AddAsync(Guid bpmnDiagramId, Guid authorUserId, string body)
	{
		try
		{
			var comment = new TblBpmnComment
			{
				BpmnCommentId = Guid.NewGuid(),
				BpmnDiagramId = bpmnDiagramId,
				ParentCommentId = null,
				ElementId = null,
				AuthorUserId = authorUserId,
				Body = body,
				IsResolved = false,
				DateCreated = DateTime.UtcNow,
				DateModified = null
			};
			// The id is generated here rather than by the database, so the returned entity already
			// carries its key.
			await Context.TblBpmnComments.AddAsync(comment);
			await Context.SaveChangesAsync();
			return comment;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			// Callers must null-check: a failed save returns no entity and the error is only
			// logged.
			return null;
		}
	}

	/// <summary>
	/// Create a reply (one level only): the parent must exist on this diagram AND must itself be a top-level comment
	/// (ParentCommentId null) - a reply-to-a-reply is rejected (returns null). Returns the created reply, or null on a
	/// missing/mismatched/nested parent or an error.
	/// </summary>
	public async Task<TblBpmnComment> AddReplyAsync(Guid bpmnDiagramId, Guid parentCommentId, Guid authorUserId, string body)
	{
		try
		{
			// Matching on both ids keeps a parent from another diagram out, so a reply never
			// crosses diagrams.
			var parent = await Context.TblBpmnComments
				.Where(tbl_bpmn_comment => tbl_bpmn_comment.BpmnCommentId == parentCommentId
					&& tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId)
				.FirstOrDefaultAsync();
			if (parent == null)
			{
				Log.Warning("{Repository}: parent comment {ParentCommentId} not found for diagram {DiagramId}.", GetType().Name, parentCommentId, bpmnDiagramId);
				return null; // not found (or on another diagram)
			}
			// Rejecting replies to replies keeps threads one level deep, which DeleteAsync relies
			// on when it cascades only one level.
			if (parent.ParentCommentId != null)
			{
				Log.Warning("{Repository}: rejecting nested reply - parent {ParentCommentId} is itself a reply on diagram {DiagramId}. One-level replies only.", GetType().Name, parentCommentId, bpmnDiagramId);
				return null; // the parent is itself a reply - reject
			}
			var reply = new TblBpmnComment
			{
				BpmnCommentId = Guid.NewGuid(),
				BpmnDiagramId = bpmnDiagramId,
				ParentCommentId = parentCommentId,
				ElementId = null,
				AuthorUserId = authorUserId,
				Body = body,
				IsResolved = false,
				DateCreated = DateTime.UtcNow,
				DateModified = null
			};
			await Context.TblBpmnComments.AddAsync(reply);
			await Context.SaveChangesAsync();
			return reply;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return null;
		}
	}

	/// <summary>Mark a comment resolved. Returns false if the comment is not on this diagram or on error.</summary>
	public async Task<bool> ResolveAsync(Guid bpmnCommentId, Guid bpmnDiagramId)
	{
		try
		{
			// A comment id paired with the wrong diagram id is treated as missing.
			var comment = await Context.TblBpmnComments
				.Where(tbl_bpmn_comment => tbl_bpmn_comment.BpmnCommentId == bpmnCommentId
					&& tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId)
				.FirstOrDefaultAsync();
			if (comment == null) return false;
			comment.IsResolved = true;
			// DateModified is set even when the comment was already resolved, so repeated calls
			// still bump the timestamp.
			comment.DateModified = DateTime.UtcNow;
			await Context.SaveChangesAsync();
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return false;
		}
	}

	/// <summary>Reopen a previously-resolved comment (idempotent: false only if the comment is not on this diagram or on error).</summary>
	public async Task<bool> ReopenAsync(Guid bpmnCommentId, Guid bpmnDiagramId)
	{
		try
		{
			var comment = await Context.TblBpmnComments
				.Where(tbl_bpmn_comment => tbl_bpmn_comment.BpmnCommentId == bpmnCommentId
					&& tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId)
				.FirstOrDefaultAsync();
			if (comment == null) return false;
			comment.IsResolved = false;
			// Reopening an already open comment still succeeds and updates DateModified.
			comment.DateModified = DateTime.UtcNow;
			await Context.SaveChangesAsync();
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return false;
		}
	}

	/// <summary>
	/// Delete a comment on this diagram. A top-level comment's replies (ParentCommentId == id) are removed too (one
	/// level). Returns false if the comment is not on this diagram or on error.
	/// </summary>
	public async Task<bool> DeleteAsync(Guid bpmnCommentId, Guid bpmnDiagramId)
	{
		try
		{
			var comment = await Context.TblBpmnComments
				.Where(tbl_bpmn_comment => tbl_bpmn_comment.BpmnCommentId == bpmnCommentId
					&& tbl_bpmn_comment.BpmnDiagramId == bpmnDiagramId)
				.FirstOrDefaultAsync();
			if (comment == null) return false;
			// Only top-level comments carry replies; deleting a reply removes just that row.
			if (comment.ParentCommentId == null)
			{
				// a top-level comment - its replies (one level) go with it
				var replies = await Context.TblBpmnComments
					.Where(tbl_bpmn_comment => tbl_bpmn_comment.ParentCommentId == bpmnCommentId)
					.ToListAsync();
				if (replies.Count > 0)
				{
					Context.TblBpmnComments.RemoveRange(replies);
				}
			}
			// Replies and parent are removed in one SaveChangesAsync, so they are deleted together
			// or not at all.
			Context.TblBpmnComments.Remove(comment);
			await Context.SaveChangesAsync();
			return true;
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			return false;
		}
	}
}
