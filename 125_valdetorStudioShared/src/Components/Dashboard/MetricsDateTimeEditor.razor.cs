/*
 * Tells a date-time edit apart as the start or the end value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using valdetor.Studio.Shared.Helpers;

namespace valdetor.Studio.Shared.Components.Dashboard
{
    internal enum EDateType
    {
        Start,
        End
    }
}
