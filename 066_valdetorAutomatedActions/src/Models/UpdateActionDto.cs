/*
 * Carries the editable fields of an action for an update; it has no ids, schedule, run results or
 * audit fields, so those cannot be set through it.
 */
using System;

namespace valdetor.AutomatedActions.Models;

public record UpdateActionDto
{
	public required string ActionName { get; set; }
	public string? Description { get; set; }
	public int MaxRunTime { get; set; }
	public Guid? OnErrorActionId { get; set; }
	public string? ParameterJson { get; set; }
	public string? OutputJson { get; set; }
	public bool Disabled { get; set; }
	public required ActionEntityDto[] ActionEntities { get; set; }
	public required ActionStepDto[] ActionSteps { get; set; }
	public required ActionTriggerDto[] ActionTriggers { get; set; }
}
