using System;

namespace valdetor.BlockViews
{
    /// <summary>
    /// this is the id's for Users in the database User table
    /// </summary>
    [Flags]
    internal enum EBlockUserRoles
    {
        None = 0,
        Administrator = 1,
        ITAdmin = 2,
        /// <summary>
        /// Values 4 is skipped; Analyst is 8 and User is 16, matching the stored ids.
        /// </summary>
        Analyst = 1 << 3,
        User = 1 << 4,
    }
}
