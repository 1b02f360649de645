using System;

namespace valdetor.BlockViews
{
    [Flags]
    public enum EBlockViewAccess 
    {
        /// <summary>
        /// Each level includes all lower-numbered roles: Administrator is 1, ITAdmin 3, Analyst 11,
        /// User 27, so All equals User.
        /// </summary>
        All = Administrator | ITAdmin | Analyst | User,
        Administrator = (int)EBlockUserRoles.Administrator,
        ITAdmin = Administrator | (int)EBlockUserRoles.ITAdmin,
        Analyst = ITAdmin | (int)EBlockUserRoles.Analyst,
        User = Analyst | (int)EBlockUserRoles.User,
        /// <summary>
        /// Open to every role, the same value as All.
        /// </summary>
        Public = All,
        /// <summary>
        /// Holds no role flag, so a lookup for a role never lists it; only a lookup without a role
        /// (ValdetorViewFactory's default branch) does.
        /// </summary>
        AvailableToValdetorUserOnly = 0
    }
}
