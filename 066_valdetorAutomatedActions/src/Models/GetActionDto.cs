/*
 * Carries one action as read: its ids, run settings, schedule and last-run state, audit stamps
 * with the linked user records, and its entities, steps and triggers as arrays.
 */
using valdetor.DatabaseRepository.Models;
using System;

namespace valdetor.AutomatedActions.Models;

public record GetActionDto
{
	public required Guid ActionId { get; set; }
	public required Guid ProjectId { get; set; }
	public required string ActionName { get; set; }
	public string? Description { get; set; }
	public bool Disabled { get; set; }
	public int MaxRunTime { get; set; }
	public Guid? OnErrorActionId { get; set; }
	public string? ParameterJson { get; set; }
	public string? OutputJson { get; set; }
	public DateTime? NextRunTime { get; set; }
	public DateTime? LastRunTime { get; set; }
	public string? LastRunResult { get; set; }
	public string? ActionStatus { get; set; }
	public DateTime DateCreated { get; set; }
	public DateTime? DateModified { get; set; }
	public Guid? CreatedBy { get; set; }
	public Guid? ModifiedBy { get; set; }
	public TblUser? CreatedByNavigation { get; set; }
	public TblUser? ModifiedByNavigation { get; set; }
	/// <summary>
	/// Required members must be set in the object initializer, and record equality compares these
	/// arrays by reference, not by their contents.
	/// </summary>
	public required ActionEntityDto[] ActionEntities { get; set; }
	public required ActionStepDto[] ActionSteps { get; set; }
	public required ActionTriggerDto[] ActionTriggers { get; set; }
}
