/*
 * Stores a configuration as a JSON string for one dataset within a project, with audit stamps and
 * links to the dataset and project rows.
 */
using System;

namespace valdetor.DatabaseRepository.Models;

public class TblEasyValdetor
{
    public Guid EasyValdetorId { get; set; }

    public Guid DatasetId { get; set; }

    public Guid ProjectId { get; set; }

    public string ConfigurationJson { get; set; }

    public DateTime DateCreated { get; set; }

    public Guid? CreatedBy { get; set; }

    public DateTime? DateModified { get; set; }

    public Guid? ModifiedBy { get; set; }

    public virtual TblDataset Dataset { get; set; }

    public virtual TblProject Project { get; set; }
}
