/*
 * Pairs an entity id with a group id, plus an integer entity type.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEntityGroup
{
    public Guid EntityId { get; set; }

    public Guid GroupId { get; set; }

    public DateTime DateCreated { get; set; }

    public int EntityType { get; set; }
}
