/*
 * A Blazor component that renders a form for editing a dashboard block's template: a title, a
 * description and, when available, a dropdown of panel types. On initialization it copies the
 * title and description from the DashboardBlock parameter and asks DashboardPanelFactory which
 * panels fit the block's output value. The render tree is built by hand, and each field's onchange
 * binder writes the edited text straight back into the matching property. A failed panel lookup is
 * logged and shown through MessageService, and the form then renders without the selector.
 */
using System.Reflection;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;

namespace valdetor.Studio.Shared.Components.TemplateEditors
{

    public class ProcessMapTemplateSelectorEditor : ComponentBase
    {
        /// <summary>
        /// The title input, description textarea and panel select all share this styling, so
        /// changing it restyles all three fields.
        /// </summary>
        private const string FieldClass = "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50";

        [Parameter]
        public DashboardBlock DashboardBlock { get; set; }
        
        [Inject]
        public required MessageService MessageService { get; set; }
        
        [Inject]
        private ILogger<ProcessMapTemplateSelectorEditor> Log { get; set; }
     
        [Parameter]
        public EventCallback<TblBlockTemplate> OnUpdateTemplate { get; set; }
        
        public string? Title { get; set; }
        
        public string? Description { get; set; }
        
        public string? DefaultPanelType { get; set; }
        
        /// <summary>
        /// Stays null when the lookup throws or returns something other than a DashboardPanelBase
        /// array; the render method then omits the panel selector.
        /// </summary>
        public DashboardPanelBase[] DashboardPanelTypes { get; private set; }

        /// <summary>
        /// DashboardBlock must already be set here, because its Title, Description and Output are
        /// read without null checks.
        /// </summary>
        protected override void OnInitialized()
        {
            Title = DashboardBlock.Title;
            Description = DashboardBlock.Description;
            GetValidPanelTypes();
        }
        
        private void GetValidPanelTypes()
        {
            try
            {
                // The "as" cast yields null instead of throwing when the factory's result is not a
                // DashboardPanelBase array, so that case skips the selector silently.
                DashboardPanelTypes = DashboardPanelFactory.Instance.GetValidPanels(DashboardBlock.Output.OutputValue) as DashboardPanelBase[];
            }
            catch (Exception ex)
            {
                // The message names this class and the method that failed, so the log entry can be
                // traced without the stack.
                Log.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
                MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders;
        /// they must stay unique and in the same order when fields are added or moved.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-flex tw-flex-col tw-h-full");

            // Title field
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "form-group tw-w-full");
            builder.AddMarkupContent(4, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"templateTitle\">Title</label>\r\n        ");
            builder.OpenElement(5, "input");
            builder.AddAttribute(6, "id", "templateTitle");
            builder.AddAttribute(7, "class", FieldClass);
            builder.AddAttribute(8, "type", "text");
            builder.AddAttribute(9, "placeholder", "Enter Text Here");
            builder.AddAttribute(10, "value", BindConverter.FormatValue(Title));
            // The binder assigns the new text to Title on change; the edit stays in this component
            // until something reads the property.
            builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => Title = value, Title));
            // Marks the onchange handler as the one that updates "value", keeping the renderer's
            // copy in step with what the browser already shows.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(12, "\r\n    ");

            // Description field
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "tw-mb-6");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "tw-flex tw-h-5/6");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-w-full");
            builder.AddMarkupContent(19, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm\" for=\"templateDescription\">Description</label>\r\n                ");
            builder.OpenElement(20, "textarea");
            builder.AddAttribute(21, "type", "text");
            builder.AddAttribute(22, "class", FieldClass);
            builder.AddAttribute(23, "id", "templateDescription");
            builder.AddAttribute(24, "placeholder", "Enter Template Description");
            builder.AddAttribute(25, "rows", "12");
            builder.AddAttribute(26, "value", BindConverter.FormatValue(Description));
            builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => Description = value, Description));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Panel type selector
            if (DashboardPanelTypes != null)
            {
                // Sequence numbers from here on are emitted only when the selector renders, which
                // the diff allows because they stay in order.
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "form-group tw-w-full");
                builder.AddMarkupContent(30, "<label class=\"tw-font-Poppins tw-font-medium tw-text-sm tw-text-secondary\" for=\"panelTypes\">Panel Types</label>\r\n            ");
                builder.OpenElement(31, "select");
                builder.AddAttribute(32, "id", "panelTypes");
                builder.AddAttribute(33, "class", FieldClass);
                builder.AddAttribute(34, "value", BindConverter.FormatValue(DefaultPanelType));
                builder.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, value => DefaultPanelType = value, DefaultPanelType));
                builder.SetUpdatesAttributeName("value");
                // Every option reuses sequence numbers 36 to 38 on each pass, as Blazor expects
                // for frames written inside a loop.
                foreach (DashboardPanelBase panel in DashboardPanelTypes)
                {
                    builder.OpenElement(36, "option");
                    // The option value is the panel's runtime type name, so DefaultPanelType ends
                    // up holding a type name, while the visible text comes from
                    // GetPanelTypeDisplayName.
                    builder.AddAttribute(37, "value", panel.GetType().Name);
                    builder.AddContent(38, panel.GetPanelTypeDisplayName());
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

    }

}
