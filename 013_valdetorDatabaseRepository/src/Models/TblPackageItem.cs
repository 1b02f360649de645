using System;

namespace valdetor.DatabaseRepository.Models;

public partial class TblPackageItem
{
    public int PackageItemId { get; set; }

    public Guid PackageId { get; set; }

    public DateTime DateCreated { get; set; }

    /// <summary>
    /// Entity type: 0 = DashboardTab, 1 = DashboardView, 2 = TabSection, 3 = DashboardElement, 4 = Notebook, 5 = Block, 6 = Dataset, 7 = Raw SQL
    /// </summary>
    public byte EntityType { get; set; }

    /// <summary>
    /// Optional reference to the source entity GUID
    /// </summary>
    public Guid? EntityId { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Holds the serialised content of the item, whose shape depends on EntityType.
    /// </summary>
    public string ItemJson { get; set; }

    public virtual TblPackage Package { get; set; }
}
