using System;
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Pages.Admin.Users
{
    /// <summary>
    /// One row of a bulk-import CSV, with what the import works out for it (display name, default
    /// password, role id) and what its checks found (duplicate, invalid, errors).
    /// </summary>
    public class ImportedUserObject : UserObject
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DisplayName { get; set; }
        public string RoleName { get; set; }
        public int RoleId { get; set; }
        public bool Disabled { get; set; }
        public string DefaultPassword { get; set; }
        public bool Duplicate { get; set; }
        public bool InvalidUser { get; set; }
        public List<string> Errors { get; set; } = new List<string>();
    }
}
