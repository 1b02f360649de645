/*
 * Data record for a package that holds its items and audit fields for creation and changes.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Studio.Packages.Types
{
    public class ValdetorPackage
    {
        public ValdetorPackage()
        {
            // Each new instance gets its own random Guid and an empty item list, so PackageItems
            // is never null unless a caller sets it so.
            PackageId = Guid.NewGuid();
            PackageItems = new List<ValdetorPackageItem>();
        }

        public Guid PackageId { get; set; }
        public String Name { get; set; }
        public String Description { get; set; }
        public String ProcessName { get; set; }
        /// <summary>
        /// The constructor leaves this at DateTime.MinValue until it is assigned.
        /// </summary>
        public DateTime DateCreated { get; set; }
        public DateTime? DateModified { get; set; }
        public Guid? CreatedBy { get; set; }
        public Guid? ModifiedBy { get; set; }
        public ICollection<ValdetorPackageItem> PackageItems { get; set; }
    }
}
