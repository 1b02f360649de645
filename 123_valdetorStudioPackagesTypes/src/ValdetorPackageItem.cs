/*
 * One entry in a package, tied to its package by PackageId, with EntityType giving the kind of
 * entity it refers to.
 */
using System;

namespace valdetor.Studio.Packages.Types
{
    public class ValdetorPackageItem
    {
        public int PackageItemId { get; set; }
        public Guid PackageId { get; set; }
        public DateTime DateCreated { get; set; }
        public PackageItemTypeEnum EntityType { get; set; }
        /// <summary>
        /// This can be null, so an item may have no entity identifier.
        /// </summary>
        public Guid? EntityId { get; set; }
        public String Title { get; set; }
        public String Description { get; set; }
        public String ItemJson { get; set; }
    }
}
