/*
 * Declares an empty internal class with no members or behavior.
 */
using Microsoft.AspNetCore.Components;

namespace valdetor.Studio.Shared.Pages.Actions.Components
{
    internal class ActionsExamples
    {
    }
}
