/*
 * Redirects during initialization with replace: true, so the /bpmn entry is swapped out of browser
 * history and Back skips it.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace valdetor.BpmnStudio.Pages;

/// <summary>
/// /bpmn root. Redirects into the repository.
/// </summary>
[Authorize]
[Route("/bpmn")]
public class BpmnHome : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void OnInitialized()
    {
        Nav.NavigateTo("/bpmn/repository", forceLoad: false, replace: true);
    }
}
