/*
 * Grid or list layout for the project gallery; Grid is 0, the default.
 */
using System.Collections.Generic;

namespace valdetor.Studio.Shared.Pages.Project
{
    public enum ProjectViewType
    {
        Grid,
        List
    }
}
