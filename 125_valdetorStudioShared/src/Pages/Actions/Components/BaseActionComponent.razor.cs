/*
 * Declares no behavior of its own: it gathers a cascaded application state, an optional action and
 * an edit flag passed as parameters, and four injected services (action domain, navigation,
 * messages, database), so any component inheriting from it receives them without redeclaring them.
 */
using Microsoft.AspNetCore.Components;
using valdetor.AutomatedActions;
using valdetor.AutomatedActions.Models;
using valdetor.DatabaseRepository;
using valdetor.ComponentBus;
using valdetor.Shared.Services;
using ComponentBus = valdetor.ComponentBus.ComponentBus;

namespace valdetor.Studio.Shared.Pages.Actions.Components;

public class BaseActionComponent : ComponentBase
{
    [CascadingParameter]
    public ValdetorApplicationState ApplicationState { get; set; }

    [Parameter]
    public GetActionDto? Action { get; set; }

    [Parameter]
    public bool EditMode { get; set; }

    [Inject]
    public ActionDomainService ActionService { get; set; }

    [Inject]
    public NavigationManager Navigator { get; set; }

    [Inject]
    public MessageService MessageService { get; set; }

    [Inject]
    public ValdetorDbService DbService { get; set; }
}
