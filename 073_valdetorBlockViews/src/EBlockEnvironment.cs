/*
 * Bit flags for deployment environments; All combines all four, so it equals 15.
 */
using System;

namespace valdetor.BlockViews
{
    [Flags]
    public enum EBlockEnvironment
    {
        None = 0,
        Development = 1,
        Demo = 2,
        Staging = 4,
        Production = 8,
        All = Development | Demo | Staging | Production
    }
}
