/*
 * Names one block type by an int id and lists the templates and blocks of that type; both
 * collections start empty.
 */
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Models;

public partial class TblBlocktype
{
    public int BlocktypeId { get; set; }

    public string BlocktypeName { get; set; } = null!;

    public string? BlocktypeDescription { get; set; }

    public virtual ICollection<TblBlockTemplate> TblBlockTemplates { get; set; } = new List<TblBlockTemplate>();

    public virtual ICollection<TblBlock> TblBlocks { get; set; } = new List<TblBlock>();
}
