/*
 * Plain data classes with no logic, carrying approval rows for diagram revisions, tenant user
 * details and pending approvals; the two approval row types share core fields but store examiner
 * and observer ids differently.
 */
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Internal to this assembly; examiner and observer ids are held here as nullable JSON text,
	/// not lists.
	/// </summary>
	internal class BpmnApprovalProjection
	{
		public System.Guid BpmnApprovalId { get; set; }
		public System.Guid BpmnDiagramId { get; set; }
		public string DiagramName { get; set; } = "";
		public System.Guid ProjectId { get; set; }
		public int RevisionNumber { get; set; }
		public string Status { get; set; } = "";
		public System.DateTime SubmittedAt { get; set; }
		public System.Guid? SubmittedByUserId { get; set; }
		public System.DateTime? DecidedAt { get; set; }
		public System.Guid? DecidedByUserId { get; set; }
		public System.Guid? ResponsibleUserId { get; set; }
		public string? ExaminerUserIdsJson { get; set; }
		public string? ObserverUserIdsJson { get; set; }
		public string? Note { get; set; }
		public System.DateTime? DueAt { get; set; }
	}

	/// <summary>
	/// Public counterpart of the projection: examiner and observer ids are lists that start empty
	/// rather than null, and MyRole, absent from the projection, is nullable.
	/// </summary>
	public class BpmnInboxRow
	{
		public System.Guid BpmnApprovalId { get; set; }
		public System.Guid BpmnDiagramId { get; set; }
		public string DiagramName { get; set; } = "";
		public System.Guid ProjectId { get; set; }
		public int RevisionNumber { get; set; }
		public string Status { get; set; } = "";
		public System.DateTime SubmittedAt { get; set; }
		public System.Guid? SubmittedByUserId { get; set; }
		public System.DateTime? DecidedAt { get; set; }
		public System.Guid? DecidedByUserId { get; set; }
		public System.Guid? ResponsibleUserId { get; set; }
		public string? Note { get; set; }
		public System.DateTime? DueAt { get; set; }
		public List<System.Guid> ExaminerUserIds { get; set; } = new List<System.Guid>();
		public List<System.Guid> ObserverUserIds { get; set; } = new List<System.Guid>();
		public string? MyRole { get; set; }
	}

	public class BpmnTenantUser
	{
		public System.Guid UserId { get; set; }
		public string DisplayName { get; set; } = "";
		public string Email { get; set; } = "";
	}

	/// <summary>
	/// Narrower approval shape without project, decision, responsible-user or due-date fields, with
	/// a nullable Comment where the other rows have Note.
	/// </summary>
	public class BpmnPendingApproval
	{
		public System.Guid BpmnApprovalId { get; set; }
		public System.Guid BpmnDiagramId { get; set; }
		public string DiagramName { get; set; } = "";
		public int RevisionNumber { get; set; }
		public System.DateTime SubmittedAt { get; set; }
		public System.Guid? SubmittedByUserId { get; set; }
		public string? Comment { get; set; }
	}
}
