using System;
using System.Threading.Tasks;
using valdetor.Engine.FilterAndCalculator;

namespace valdetor.Studio.Shared.Components.Copilot
{
    /// <summary>
    /// Chat Copilot panel for the main site sidebar.
    /// Renders the single source of truth UnifiedCopilotPanel with the hardcoded Chat assistant ID.
    /// This assistant has no knowledge base - it's a general-purpose AI assistant.
    /// </summary>
    public class ChatCopilotPanel : CopilotPanelBase
    {
        // Hardcoded Chat assistant ID from AssistantSetting
        private static readonly Guid CHAT_ASSISTANT_ID = Guid.Parse("D7D56798-4387-4DC2-8D88-367CD1C6F4C9");

        protected override Guid AssistantId => CHAT_ASSISTANT_ID;

        protected override string PanelName => "Chat";

        /// <summary>
        /// Always completes synchronously with an empty array; nothing is fetched.
        /// </summary>
        protected override Task<KnowledgeSegment[]> GetBaseKnowledgeAsync()
        {
            // Chat assistant has no base knowledge - it's a general-purpose assistant
            return Task.FromResult(Array.Empty<KnowledgeSegment>());
        }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Until the base class marks itself initialized and a non-empty tenant is set, the
            // spinner is shown, so the chat panel never mounts with an empty tenant.
            if (_initialized && _currentTenantId != Guid.Empty)
            {
                // Render the Unified Copilot Panel with chat-specific settings
                __builder.OpenComponent<UnifiedCopilotPanel>(0);
                // Sequence numbers 0–12 are fixed literals so Blazor's diffing can match frames
                // between renders; keep them constant and unique when adding parameters.
                __builder.AddComponentParameter(1, nameof(UnifiedCopilotPanel.TenantId), _currentTenantId);
                __builder.AddComponentParameter(2, nameof(UnifiedCopilotPanel.AssistantId), AssistantId);
                // The cast picks the Func<Task<KnowledgeSegment[]>> delegate type the parameter
                // expects from the method group.
                __builder.AddComponentParameter(3, nameof(UnifiedCopilotPanel.GetBaseKnowledgeAsync), (Func<Task<KnowledgeSegment[]>>)GetBaseKnowledgeAsync);
                // PanelName, "Chat", labels the knowledge source even though that source is always
                // empty.
                __builder.AddComponentParameter(4, nameof(UnifiedCopilotPanel.BaseKnowledgeSource), PanelName);
                __builder.AddComponentParameter(5, nameof(UnifiedCopilotPanel.CurrentUserDisplayName), ApplicationState.GetCurrentUserDisplayName());
                __builder.AddComponentParameter(6, nameof(UnifiedCopilotPanel.CoPilotSetting), CoPilotSetting);
                // Collapse state is owned here: the child reports changes through
                // CollapsedChanged, and the next render passes the updated _collapsed back down.
                __builder.AddComponentParameter(7, nameof(UnifiedCopilotPanel.Collapsed), _collapsed);
                // The callback is bound to this component, so Blazor re-renders this panel after
                // HandleCollapsedChanged runs.
                __builder.AddComponentParameter(8, nameof(UnifiedCopilotPanel.CollapsedChanged), Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, HandleCollapsedChanged));

                // Pass chat-specific customization
                __builder.AddComponentParameter(9, nameof(UnifiedCopilotPanel.CopilotTitle), "AI Teammate");
                __builder.AddComponentParameter(10, nameof(UnifiedCopilotPanel.CopilotTagLine), "Your AI Process Companion");
                __builder.AddComponentParameter(11, nameof(UnifiedCopilotPanel.EmptyStateMessage), "Ask me anything about your process analysis...");

                __builder.CloseComponent();
            }
            else
            {
                // Show loading state until initialized
                __builder.AddMarkupContent(12, "<div class=\"tw-flex tw-items-center tw-justify-center tw-p-8 tw-h-full\"><div class=\"tw-flex tw-flex-col tw-items-center tw-space-y-3\"><div class=\"tw-animate-spin tw-rounded-full tw-h-10 tw-w-10 tw-border-b-2 tw-border-primary\"></div>\r\n            <span class=\"tw-text-sm tw-text-bodytext\">Initializing AI Teammate...</span></div></div>");
            }
        }
    }
}
