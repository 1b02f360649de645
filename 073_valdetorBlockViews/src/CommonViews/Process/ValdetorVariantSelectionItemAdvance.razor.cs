/*
 * Renders one row of a variant list: its name, case and event counts, an optional severity icon, a
 * formatted share, and a menu with Edit and Show Data actions. The row's data is loaded from the
 * variant's sample case by UpdateVariantSettings. That method runs at initialisation, again after
 * the first render, and again whenever the session bus publishes an UpdateVariantInfoEvent whose
 * full variant string matches this row. Clicks select the row through the cascading selection
 * panel. The menu actions and the severity icon forward the variant to parent callbacks or publish
 * an event on the bus. Dispose removes the bus subscription made at initialisation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.ComponentBus;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Shared.Events;
using valdetor.Studio.Blazor.SimpleComponents.Dropdown;
using System;
using System.Linq;
using System.Threading.Tasks;
using Model = valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.CommonViews.Process
{
	public class ValdetorVariantSelectionItemAdvance : ComponentBase, IDisposable
	{
        [CascadingParameter] public ValdetorProcessMapVariantSelectionPanel SelectionPanel { get; set; }

        [Inject] public ISessionBus SessionBus { get; set; }

        [Parameter] public VariantInfo Variant { get; set; }
        [Parameter] public EventCallback<VariantInfo> OnShowVariantData { get; set; }
        [Parameter] public EventCallback<VariantInfo> OnEditVariant { get; set; }
        [Parameter] public EventCallback<VariantInfo> OnVariantUpdated { get; set; }

        /// <summary>
        /// Holds the handle returned by Subscribe, and Dispose passes it back to Unsubscribe. When
        /// SessionBus is null, no subscription is made and Dispose skips the call.
        /// </summary>
        public Guid SubscriptionId { get; set; }
        public string VariantName { get; set; }
        public string Severity { get; private set; }
        public Model::SuperVariantInfoList VariantInfoList { get; private set; }

        public void Dispose()
        {
            SessionBus?.Unsubscribe(SubscriptionId);
        }
        protected override async Task OnInitializedAsync()
        {
            if (SessionBus is not null)
            {
                SubscriptionId = SessionBus.Subscribe<UpdateVariantInfoEvent>(async x => await HandleUpdateInfo(x));
            }

            await UpdateVariantSettings();
        }
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await UpdateVariantSettings();
            }
        }
        /// <summary>
        /// The match is exact and case-sensitive. Any severity other than "High", "Medium" or
        /// "Low", including null, gets no colour class.
        /// </summary>
        private string GetVariantSeverityClass()
        {
            switch (Severity)
            {
                case "High":
                    return "tw-text-red-600";
                case "Medium":
                    return "tw-text-orange-500";
                case "Low":
                    return "tw-text-yellow-500";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the display name and writes it back into the shared Variant object. Later calls
        /// to GetVariantName therefore fall back to the name resolved here, not to the original
        /// one.
        /// </summary>
        private async Task UpdateVariantSettings()
        {
            Model::SuperLog log = Variant.SampleCase.GetLog();

            this.VariantInfoList = log.VariantInfoList;

            this.VariantName = GetVariantName();
            Variant.VariantName = VariantName;

            // Severity is taken from a calculated value on the sample case. A value that is not a
            // string becomes null, which hides the severity icon and gives no colour class.
            Severity = Variant?.SampleCase?.GetValue("~calc~ConformanceIssueSeverity") as string;

            // The one-millisecond delay makes the method yield. InvokeAsync then runs
            // StateHasChanged on the renderer's context, which is needed when this runs from a bus
            // callback rather than a UI event.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleUpdateInfo(UpdateVariantInfoEvent x)
        {
            if (x is not null)
            {
                // Many rows may subscribe to the same event, so each row refreshes only when the
                // event's full variant string equals its own sample case's.
                if (x.VariantFullString == Variant?.SampleCase?.VariantFullString)
                {
                    await UpdateVariantSettings();
                }
            }
        }

        private async Task HandleSelectVariant(MouseEventArgs e)
        {
            if (SelectionPanel is not null)
            {
                await SelectionPanel.Select(e, Variant);
            }
        }

        /// <summary>
        /// A row counts as selected when any selected item has the same Variant identifier,
        /// compared by equality rather than by reference.
        /// </summary>
        public string GetSelectedItemClass()
        {
            var selectedClass = "tw-font-bold";
            var unSelectedClass = "tw-font-normal ";
            if (SelectionPanel?.SelectedItems is not null && Variant is not null)
            {
                if (SelectionPanel.SelectedItems.FirstOrDefault(x => x.Variant == Variant.Variant) is not null)
                {
                    return selectedClass;
                }
            }
            return unSelectedClass;
        }

        private void ShowConformanceIssues()
        {
            var issues = Variant?.SampleCase?.GetConformanceIssues();
            SessionBus?.Publish(new Shared.Events.ShowConformanceIssuesEvent() { ConformanceIssues = issues });
        }

        /// <summary>
        /// The value is a fraction that the "%" format multiplies by 100. Smaller values keep more
        /// decimals, so tiny shares do not round to zero. For example, 0.00005 gives "0.005%",
        /// 0.005 gives "0.5%" and 0.1234 gives "12.3%". Formatting uses the current culture, and
        /// null gives "N/A".
        /// </summary>
        private string GetFormattedVariantPercentage(double? variantPercentage)
        {
            if (variantPercentage is not null)
            {
                if (variantPercentage < 0.0001)
                {
                    return variantPercentage.Value.ToString("0.####%");
                }
                else if (variantPercentage < 0.001)
                {
                    return variantPercentage.Value.ToString("0.###%");
                }
                else if (variantPercentage < 0.01)
                {
                    return variantPercentage.Value.ToString("0.##%");
                }
                else
                {
                    return variantPercentage.Value.ToString("0.#%");
                }
            }
            return "N/A";
        }

        /// <summary>
        /// Prefers the name stored in the log's variant info list for this sample case's full
        /// variant string. It falls back to the Variant's own name when there is no entry or the
        /// stored name is null or empty.
        /// </summary>
        private string GetVariantName()
        {
            var variantInfo = VariantInfoList?.GetVariantInfo(Variant.SampleCase.VariantFullString);
            if (variantInfo is null)
            {
                return Variant?.VariantName;
            }

            if (string.IsNullOrEmpty(variantInfo.VariantName))
            {
                return Variant?.VariantName;
            }

            return variantInfo?.VariantName;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // A null Variant renders nothing, so the row simply disappears instead of failing.
            if (Variant is not null)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-text-xs tw-py-1.5 tw-space-x-2 tw-items-center tw-font-Poppins tw-cursor-pointer tw-border-t hover:tw-text-bold  tw-select-none " + GetSelectedItemClass());
                builder.AddAttribute(2, "id", Variant.Variant);
                // The key is the variant identifier, so diffing keeps each row's element tied to
                // its variant when the list is reordered.
                builder.SetKey(Variant.Variant);

                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "class", "tw-flex tw-flex-col tw-flex-1");
                // Clicking the name and count column selects the variant. Preventing default and
                // stopping propagation keep the click from reaching outer handlers.
                builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelectVariant));
                builder.AddEventPreventDefaultAttribute(6, "onclick", true);
                builder.AddEventStopPropagationAttribute(7, "onclick", true);

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-truncate tw-flex-1");
                // GetVariantName is called again for both the tooltip and the text, so the row
                // shows the current lookup result, not only the cached VariantName.
                builder.AddAttribute(10, "title", GetVariantName());
                builder.AddContent(11, GetVariantName());
                builder.CloseElement();
                builder.AddMarkupContent(12, "\r\n\r\n            ");

                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "tw-text-tiny");
                builder.AddContent(15, Variant.Count);
                builder.AddContent(16, " Cases with ");
                builder.AddContent(17, Variant.EventCount);
                builder.AddContent(18, " Events ");
                builder.CloseElement();

                builder.CloseElement();

                // The warning icon appears only for a non-blank severity. Clicking it publishes
                // the sample case's conformance issues on the session bus.
                if (!string.IsNullOrWhiteSpace(Severity))
                {
                    builder.OpenElement(19, "i");
                    builder.AddAttribute(20, "class", "fas fa-exclamation-triangle tw-text-xs " + GetVariantSeverityClass());
                    builder.AddAttribute(21, "title", Severity);
                    builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowConformanceIssues));
                    builder.CloseElement();
                }

                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "tw-text-xs " + GetVariantSeverityClass());
                // The percentage cell also selects the variant and uses the same severity colour
                // as the icon.
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSelectVariant));
                builder.AddContent(26, GetFormattedVariantPercentage(Variant?.Percent));
                builder.CloseElement();
                builder.AddMarkupContent(27, "\r\n\r\n\r\n\r\n\r\n\r\n        ");

                builder.OpenElement(28, "div");
                // The dropdown toggle is the ellipsis icon. Its content holds the two action
                // items, Edit and Show Data.
                builder.OpenComponent<ValdetorDropdown>(29);
                builder.AddAttribute(30, "DropdownToggleTemplate", (RenderFragment)(toggleBuilder =>
                {
                    toggleBuilder.AddMarkupContent(31, "<div class=\"tw-w-4 tw-cursor-pointer tw-flex tw-items-center tw-justify-end\"><i class=\"fas fa-ellipsis-v fa-lg\"></i></div>");
                }));
                builder.AddAttribute(32, "ChildContent", (RenderFragment)(containerBuilder =>
                {
                    containerBuilder.OpenComponent<ValdetorDropdownItemsContainer>(33);
                    containerBuilder.AddComponentParameter(34, "class", "tw-absolute tw-bg-background tw-right-0 tw-mt-0 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-50 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
                    containerBuilder.AddAttribute(35, "ChildContent", (RenderFragment)(itemsBuilder =>
                    {
                        itemsBuilder.OpenComponent<ValdetorDropdownItem>(36);
                        itemsBuilder.AddAttribute(37, "ChildContent", (RenderFragment)(editBuilder =>
                        {
                            editBuilder.OpenElement(38, "div");
                            editBuilder.AddAttribute(39, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group");
                            // Edit hands the whole Variant to the parent's OnEditVariant. Stopping
                            // propagation keeps the click from also selecting the row or reaching
                            // outer handlers.
                            editBuilder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnEditVariant.InvokeAsync(Variant)));
                            editBuilder.AddEventPreventDefaultAttribute(41, "onclick", true);
                            editBuilder.AddEventStopPropagationAttribute(42, "onclick", true);
                            editBuilder.AddMarkupContent(43, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>\r\n\r\n                                ");
                            editBuilder.AddMarkupContent(44, "<div class=\"tw-flex-1 tw-px-3 tw-text-xs tw-font-bold\">Edit</div>");
                            editBuilder.CloseElement();
                        }));
                        itemsBuilder.CloseComponent();
                        itemsBuilder.AddMarkupContent(45, "\r\n                        ");

                        itemsBuilder.OpenComponent<ValdetorDropdownItem>(46);
                        itemsBuilder.AddAttribute(47, "ChildContent", (RenderFragment)(showDataBuilder =>
                        {
                            showDataBuilder.OpenElement(48, "div");
                            showDataBuilder.AddAttribute(49, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group");
                            // Show Data hands the Variant to the parent's OnShowVariantData, with
                            // the same default-prevention and propagation rules as Edit.
                            showDataBuilder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await OnShowVariantData.InvokeAsync(Variant)));
                            showDataBuilder.AddEventPreventDefaultAttribute(51, "onclick", true);
                            showDataBuilder.AddEventStopPropagationAttribute(52, "onclick", true);
                            showDataBuilder.AddMarkupContent(53, "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>\r\n                                ");
                            showDataBuilder.AddMarkupContent(54, "<div class=\"tw-flex-1 tw-px-3 tw-text-xs tw-font-bold\">Show Data</div>");
                            showDataBuilder.CloseElement();
                        }));
                        itemsBuilder.CloseComponent();
                    }));
                    containerBuilder.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }
        }
    }
}
