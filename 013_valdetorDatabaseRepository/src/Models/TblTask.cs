/*
 * Holds one task of a project: its number, integer status and type codes, title, description,
 * assignee, audit ids and times, optional deadline, a decimal Kanban ordering value and an
 * optional snooze date.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblTask
{
    public Guid TaskId { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid ProjectId { get; set; }

    public int TaskNumber { get; set; }

    public int TaskStatusId { get; set; }

    public int TaskTypeId { get; set; }

    public string Title { get; set; } = null!;

    public string Description { get; set; } = null!;

    public Guid? AssignedTo { get; set; }

    /// <summary>
    /// Not nullable here, unlike CreatedBy on TblProject, so every task carries a creator id.
    /// </summary>
    public Guid CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    public DateOnly? Deadline { get; set; }

    public decimal KanbanOrder { get; set; }

    public DateOnly? SnozedUntil { get; set; }
}
