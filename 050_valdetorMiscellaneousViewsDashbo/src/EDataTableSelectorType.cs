/*
 * Defines three selector modes; None is 0, so it is the default value.
 */
#region

using System;

#endregion

namespace valdetor.MiscellaneousViews.Dashboard
{
    public enum EDataTableSelectorType
    {
        None = 0,
        Single = 1,
        Multiple = 2,
    }
}
