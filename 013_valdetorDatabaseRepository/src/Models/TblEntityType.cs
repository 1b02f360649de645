/*
 * Describes an entity type by its integer id, internal name, display name, description and
 * creation time.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEntityType
{
    public int EntityTypeId { get; set; }

    public string EntityTypeName { get; set; }

    public string DisplayName { get; set; }

    public string Description { get; set; }

    public DateTime DateCreated { get; set; }
}
