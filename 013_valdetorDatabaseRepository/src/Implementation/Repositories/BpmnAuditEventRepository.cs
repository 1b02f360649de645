/*
 * Records audit events for BPMN diagrams and reads them back through the Entity Framework context
 * passed to the constructor. A write adds one row and saves it at once. Reads filter by tenant,
 * diagram, event type, actor or time window, sort newest first and cap the number of rows. Each
 * public async method catches any exception, logs it through Serilog, and returns an empty list or
 * nothing, so callers see a failure the same way as an empty result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Models;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	public class BpmnAuditEventRepository
	{
		public BpmnAuditEventRepository(ValdetorContext context)
		{
			Context = context;
		}

		/// <summary>
		/// The id and the UTC timestamp are set here at call time, and detailsJson is stored as
		/// given. SaveChangesAsync commits every pending change tracked by the context, not just
		/// this row.
		/// </summary>
		public async Task LogAsync(Guid tenantId, Guid? bpmnDiagramId, string eventType, Guid? actorUserId, string detailsJson = null)
		{
			try
			{
				var row = new TblBpmnAuditEvent
				{
					BpmnAuditEventId = Guid.NewGuid(),
					TenantId = tenantId,
					BpmnDiagramId = bpmnDiagramId,
					EventType = eventType,
					ActorUserId = actorUserId,
					At = DateTime.UtcNow,
					DetailsJson = detailsJson
				};

				await Context.TblBpmnAuditEvents.AddAsync(row);
				await Context.SaveChangesAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
			}
		}

		/// <summary>
		/// Matches on diagram id alone; with the default limit of 100, a diagram with 250 events
		/// returns its 100 newest.
		/// </summary>
		public async Task<List<TblBpmnAuditEvent>> ListByDiagramAsync(Guid bpmnDiagramId, int limit = 100)
		{
			try
			{
				return await Context.TblBpmnAuditEvents
					.Where(a => a.BpmnDiagramId == bpmnDiagramId)
					.OrderByDescending(a => a.At)
					.Take(limit)
					.ToListAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblBpmnAuditEvent>();
			}
		}

		public async Task<List<TblBpmnAuditEvent>> QueryAsync(Guid tenantId, Guid? bpmnDiagramId, string eventType, Guid? actorUserId, DateTime? fromUtc, DateTime? toUtc, int limit = 200)
		{
			try
			{
				// Optional filters are added one at a time and combined with AND; a null value, or
				// a blank or whitespace eventType, leaves that filter out.
				var q = Context.TblBpmnAuditEvents.Where(a => a.TenantId == tenantId);
				if (bpmnDiagramId.HasValue)
				{
					q = q.Where(a => a.BpmnDiagramId == bpmnDiagramId.Value);
				}
				if (!string.IsNullOrWhiteSpace(eventType))
				{
					q = q.Where(a => a.EventType == eventType);
				}
				if (actorUserId.HasValue)
				{
					q = q.Where(a => a.ActorUserId == actorUserId.Value);
				}
				if (fromUtc.HasValue)
				{
					// Both time bounds are inclusive, so with fromUtc 09:00 and toUtc 10:00,
					// events at exactly 09:00 and 10:00 are returned.
					q = q.Where(a => a.At >= fromUtc.Value);
				}
				if (toUtc.HasValue)
				{
					q = q.Where(a => a.At <= toUtc.Value);
				}
				// Sorting comes before Take, so the limit keeps the latest rows rather than an
				// arbitrary subset.
				return await q.OrderByDescending(a => a.At).Take(limit).ToListAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblBpmnAuditEvent>();
			}
		}

		public async Task<List<TblBpmnAuditEvent>> ListByTenantAsync(Guid tenantId, int limit = 200)
		{
			try
			{
				return await Context.TblBpmnAuditEvents
					.Where(a => a.TenantId == tenantId)
					.OrderByDescending(a => a.At)
					.Take(limit)
					.ToListAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<TblBpmnAuditEvent>();
			}
		}

		/// <summary>
		/// The tenant is checked on both the event and the diagram, and a null actorUserId includes
		/// every user. Grouping is keyed on the diagram's own fields, so each diagram yields one
		/// row: a diagram created at 09:00 and saved at 11:00 gives one entry with LastEventAt
		/// 11:00.
		/// </summary>
		public async Task<List<BpmnRecentDiagram>> ListRecentlyOpenedAsync(Guid tenantId, Guid? actorUserId, int take = 10)
		{
			try
			{
				// Created and Saved events count as opens. Deleted diagrams drop out
				// because the inner join yields no row once the diagram is gone.
				var query = Context.TblBpmnAuditEvents
					.Join(
						Context.TblBpmnDiagrams,
						a => a.BpmnDiagramId,
						d => d.BpmnDiagramId,
						(a, d) => new { a, d })
					.Where(x => x.a.TenantId == tenantId && x.d.TenantId == tenantId)
					.Where(x => x.a.EventType == EventCreated || x.a.EventType == EventSaved)
					.Where(x => actorUserId == null || x.a.ActorUserId == actorUserId);

				// Latest event per diagram: group by the diagram's fields and take the max At.
				var grouped = query
					.GroupBy(row => new
					{
						row.d.BpmnDiagramId,
						row.d.ProjectId,
						row.d.Name,
						row.d.LifecycleState,
						row.d.CurrentRevisionNumber
					})
					.Select(grouped => new BpmnRecentDiagram
					{
						BpmnDiagramId = grouped.Key.BpmnDiagramId,
						ProjectId = grouped.Key.ProjectId,
						Name = grouped.Key.Name,
						LifecycleState = grouped.Key.LifecycleState,
						CurrentRevisionNumber = grouped.Key.CurrentRevisionNumber,
						LastEventAt = grouped.Max(row => row.a.At)
					})
					.OrderByDescending(row => row.LastEventAt)
					.Take(take);

				// The whole join, group and sort runs as one database query at this point.
				return await grouped.ToListAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
				return new List<BpmnRecentDiagram>();
			}
		}

		/// <summary>
		/// Values stored in EventType; within this class only Created and Saved are read, by
		/// ListRecentlyOpenedAsync.
		/// </summary>
		public const string EventCreated = "Created";
		public const string EventRenamed = "Renamed";
		public const string EventSaved = "Saved";
		public const string EventSubmittedForReview = "SubmittedForReview";
		public const string EventApproved = "Approved";
		public const string EventRejected = "Rejected";
		public const string EventRequestChanges = "RequestChanges";
		public const string EventWithdrawn = "Withdrawn";
		public const string EventPublished = "Published";
		public const string EventUnpublished = "Unpublished";
		public const string EventDeprecated = "Deprecated";
		public const string EventArchived = "Archived";
		public const string EventDeleted = "Deleted";

		/// <summary>
		/// The single context that every method here reads from and saves to.
		/// </summary>
		protected readonly ValdetorContext Context;
	}
}
