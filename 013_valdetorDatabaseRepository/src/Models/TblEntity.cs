/*
 * Describes a named entity with an integer id, a description and a creation time.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEntity
{
    public int EntityId { get; set; }

    public string EntityName { get; set; }

    public string EntityDescription { get; set; }

    public DateTime DateCreated { get; set; }
}
