/*
 * Supplies the Actions copilot with a text knowledge segment about a Python actions environment,
 * and renders a UnifiedCopilotPanel wired to that knowledge once the panel is ready.
 * GetBaseKnowledgeAsync wraps the text from BuildActionsContext in a single "ActionsContext"
 * segment. It returns an empty array when that text is empty or when an exception occurs. The
 * render tree passes GetBaseKnowledgeAsync itself as a delegate, so the child panel calls it
 * whenever it needs the knowledge. Until the inherited _initialized flag is set and a non-empty
 * tenant id is known, a spinner with a localized initializing message is shown instead.
 */
using valdetor.Api.Client;
using valdetor.Api.Client.Models;
using valdetor.Api.Dto;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Engine.FilterAndCalculator;
using valdetor.Studio.Shared.Resources;
using System.Text;

namespace valdetor.Studio.Shared.Components.Copilot;

public class ActionsCopilotPanel : CopilotPanelBase
{
    // Actions Co-pilot Assistant ID
    private static readonly Guid ACTIONS_ASSISTANT_ID = Guid.Parse( "8ED9503B-F108-49DF-A785-B3D271E7C142" );

    [Inject]
    private IStringLocalizer<SharedResources> L { get; set; } = null!;

    /// <summary>
    /// Python environment information from the Node
    /// </summary>
    [Parameter]
    public CoPilotEnvironmentInfo? EnvironmentInfo { get; set; }

    protected override Guid AssistantId => ACTIONS_ASSISTANT_ID;
    /// <summary>
    /// Passed to the child panel as BaseKnowledgeSource, labelling where the base knowledge came
    /// from.
    /// </summary>
    protected override string PanelName => "Actions";

    protected override Task<KnowledgeSegment[]> GetBaseKnowledgeAsync()
    {
        try
        {
            var Context = BuildActionsContext();

            // The success path of BuildActionsContext always appends fixed lines, so an empty
            // result only comes from its own catch block; this check turns that failure into "no
            // segments".
            if ( string.IsNullOrEmpty( Context ) )
            {
                return Task.FromResult( Array.Empty<KnowledgeSegment>() );
            }

            var Segment = new KnowledgeSegment( "ActionsContext", Context );
            return Task.FromResult( new[] { Segment } );
        }
        catch ( Exception ex )
        {
            // Returning an empty array instead of rethrowing lets the copilot keep running on its
            // assistant instructions alone.
            Logger.LogError( ex, "Error getting actions base knowledge - copilot will work with assistant instructions only" );
            return Task.FromResult( Array.Empty<KnowledgeSegment>() );
        }
    }

    private string BuildActionsContext()
    {
        var Builder = new StringBuilder();

        try
        {
            // Python environment information
            Builder.AppendLine( "Python Actions Context" );
            Builder.AppendLine();
            Builder.AppendLine( "Available Python Environment:" );
            Builder.AppendLine( "- Python version: 3.x" );
            Builder.AppendLine( "- Execution: Docker container or local Python" );
            Builder.AppendLine();

            // A null EnvironmentInfo skips the whole section. Otherwise each field line is written
            // only when its value is non-empty, so a name with no email gives the header, one "-
            // User:" line and a blank line.
            if ( EnvironmentInfo != null )
            {
                Builder.AppendLine( "Environment Information:" );
                if ( !string.IsNullOrEmpty( EnvironmentInfo.user_name ) )
                {
                    Builder.AppendLine( $"- User: {EnvironmentInfo.user_name}" );
                }
                if ( !string.IsNullOrEmpty( EnvironmentInfo.user_email ) )
                {
                    Builder.AppendLine( $"- Email: {EnvironmentInfo.user_email}" );
                }
                Builder.AppendLine();
            }

            // Actions-specific capabilities
            Builder.AppendLine( "Common Action Capabilities:" );
            Builder.AppendLine( "- Data processing and transformation" );
            Builder.AppendLine( "- API calls and integrations" );
            Builder.AppendLine( "- File operations" );
            Builder.AppendLine( "- Database queries" );
            Builder.AppendLine( "- Email notifications" );
            Builder.AppendLine();

            // The text is rebuilt on every call, so a changed EnvironmentInfo parameter shows up
            // the next time the child asks for knowledge.
            return Builder.ToString();
        }
        catch ( Exception ex )
        {
            Logger.LogError( ex, "Error building actions context information" );
            return string.Empty;
        }
    }

    protected override void BuildRenderTree( RenderTreeBuilder __builder )
    {
        // Both conditions must hold. A tenant id of Guid.Empty keeps the spinner up even after
        // initialization.
        if ( _initialized && _currentTenantId != Guid.Empty )
        {
            __builder.OpenComponent<UnifiedCopilotPanel>( 0 );
            __builder.AddComponentParameter( 1, "TenantId", _currentTenantId );
            __builder.AddComponentParameter( 2, "AssistantId", AssistantId );
            // A delegate is passed rather than its result, so the knowledge is built when the
            // child invokes it, not when this component renders.
            __builder.AddComponentParameter( 3, "GetBaseKnowledgeAsync", new Func<Task<KnowledgeSegment[]>>( GetBaseKnowledgeAsync ) );
            __builder.AddComponentParameter( 4, "BaseKnowledgeSource", PanelName );
            __builder.AddComponentParameter( 5, "CurrentUserDisplayName", ApplicationState.GetCurrentUserDisplayName() );
            __builder.AddComponentParameter( 6, "CoPilotSetting", CoPilotSetting );
            __builder.AddComponentParameter( 7, "Collapsed", _collapsed );
            // Created with this component as receiver, so Blazor re-renders this panel after
            // HandleCollapsedChanged runs and the new _collapsed value flows back down.
            __builder.AddComponentParameter( 8, "CollapsedChanged", EventCallback.Factory.Create<bool>( this, HandleCollapsedChanged ) );
            // The localizer indexer returns a LocalizedString; the cast takes its text value.
            __builder.AddComponentParameter( 9, "CopilotTitle", (string)L[ "Copilot.Actions.Title" ] );
            __builder.AddComponentParameter( 10, "CopilotTagLine", (string)L[ "Copilot.Actions.TagLine" ] );
            __builder.AddComponentParameter( 11, "EmptyStateMessage", (string)L[ "Copilot.Actions.EmptyStateMessage" ] );
            __builder.CloseComponent();
        }
        else
        {
            // This branch uses its own sequence numbers (12 onward), so the diff treats the
            // spinner as different content from the copilot component.
            __builder.OpenElement( 12, "div" );
            __builder.AddAttribute( 13, "class", "tw-flex tw-items-center tw-justify-center tw-p-8 tw-h-full" );
            __builder.OpenElement( 14, "div" );
            __builder.AddAttribute( 15, "class", "tw-flex tw-flex-col tw-items-center tw-space-y-3" );
            __builder.AddMarkupContent( 16, "<div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>\r\n            " );
            __builder.OpenElement( 17, "span" );
            __builder.AddAttribute( 18, "class", "tw-text-sm tw-text-bodytext" );
            __builder.AddContent( 19, (string)L[ "Copilot.Actions.Initializing" ] );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
