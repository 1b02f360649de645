/*
 * Passes unmatched attributes and child content through to its markup.
 */
using Microsoft.AspNetCore.Components;
using System.Collections.Generic;

namespace valdetor.Studio.Blazor.SimpleComponents.Dropdown
{
    public partial class ValdetorDropdownItemsContainer
    {
        [Parameter(CaptureUnmatchedValues = true)]
        public IDictionary<string, object> AdditionalAttributes { get; set; }

        [Parameter] public RenderFragment ChildContent { get; set; }
    }
}
