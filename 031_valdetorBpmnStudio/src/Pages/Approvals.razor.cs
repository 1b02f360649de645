/*
 * Sends anyone who reaches /bpmn/approvals to the repository page as soon as the component
 * initializes, inside the BPMN layout and only for authorized users.
 */
using valdetor.BpmnStudio.Components.Layout;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace valdetor.BpmnStudio.Pages;

[Authorize]
[Route("/bpmn/approvals")]
[Layout(typeof(BpmnLayout))]
public class Approvals : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void OnInitialized()
    {
        Nav.NavigateTo("/bpmn/repository", forceLoad: false, replace: true);
    }
}
