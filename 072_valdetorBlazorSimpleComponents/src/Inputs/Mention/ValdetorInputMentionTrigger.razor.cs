/*
 * Declares one mention trigger as a child of ValdetorInputMention. It renders nothing and only
 * supplies its character, callbacks and dropdown items to the parent, which reads them when that
 * character is typed.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Blazor.SimpleComponents.Inputs.Mention;

public class ValdetorInputMentionTrigger : ComponentBase
{
    [CascadingParameter]
    public ValdetorInputMention? ValdetorInputMentionReference { get; set; }

    [Parameter]
    public char TriggerCharacter { get; set; }
    [Parameter]
    public EventCallback<char> OnTriggered { get; set; }
    [Parameter]
    public EventCallback<string> OnQueryTextChanged { get; set; }
    [Parameter]
    public RenderFragment? SearchItems { get; set; }
    
    /// <summary>
    /// Set once per instance in OnInitialized; mentions started by this trigger store it as
    /// TriggerId.
    /// </summary>
    public Guid Id { get; private set; }

    protected override void OnInitialized()
    {
        Id = Guid.NewGuid();
        // Without an enclosing ValdetorInputMention the trigger is never registered and never
        // fires.
        if (ValdetorInputMentionReference != null)
            ValdetorInputMentionReference.AddInputTriggerComponentReference(this);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
    }
}
