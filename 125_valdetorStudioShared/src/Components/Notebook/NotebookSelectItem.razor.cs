/*
 * Declares an empty component class with no parameters or rendering.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Components.Notebook
{
    public class NotebookSelectItem : ComponentBase
    {
    }
}
