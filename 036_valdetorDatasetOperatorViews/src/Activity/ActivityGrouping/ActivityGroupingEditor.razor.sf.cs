/*
 * Builds the editor's markup: a text input for the group name, a checklist of all activities with
 * the current selection, and a dropdown that offers only the selected activities as master
 * candidates. Nothing renders until Operator is set, and each section is guarded by a null check
 * on its collection. Change events are routed to the handlers in the partial class, which update
 * the Operator and save it.
 */
#pragma warning disable 1591

namespace valdetor.DatasetOperatorViews.Activity.ActivityGrouping
{
    #line default
    using System;
    using System.Collections.Generic;
    using Microsoft.AspNetCore.Components;
    using Microsoft.JSInterop;
    using valdetor.BlockViews;
    using valdetor.Engine.Enrichment;
    using valdetor.Engine.FilterAndCalculator.Calculators;
    using valdetor.Engine.Model.Super;
    using valdetor.Studio.Blazor;
    using valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem;
    using valdetor.Super.Components.Checklist;
    public partial class ActivityGroupingEditor : ValdetorDatasetOperatorEditorBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Operator is null when the wrapper's operator is not an OperatorActivityGrouping, so
            // the whole editor stays empty.
            if (Operator is not null)
            {
                __builder.OpenElement(0, "div");
                __builder.AddMarkupContent(1, "<label for=\"activityGroupName\">Activity Group Name</label>\r\n        ");
                __builder.OpenElement(2, "input");
                __builder.AddAttribute(3, "id", "activityGroupName");
                __builder.AddAttribute(4, "type", "text");
                __builder.AddAttribute(5, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                __builder.AddAttribute(6, "value", Operator.ActivityGroupName);
                // The HTML change event fires when the field is committed, for example on leaving
                // it, and not on each keystroke, so the name is saved once per edit.
                __builder.AddAttribute(7, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleOnActivityGroupNameChanged));
                __builder.CloseElement();
                __builder.CloseElement();
                if (this.Activities is not null)
                {
                    __builder.OpenComponent<valdetor.Super.Components.Checklist.SuperChecklistContainer<valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem.ActivityInfo>>(8);
                    __builder.AddComponentParameter(9, "Title", "Activities");
                    // The checklist receives the current collection instances;
                    // SetValidActivityValues swaps in new ones after loading, so the component
                    // gets fresh references on the next render.
                    __builder.AddComponentParameter(10, "Items", Activities);
                    __builder.AddComponentParameter(11, "SelectedItems", SelectedActivities);
                    __builder.AddComponentParameter(12, "SelectedItemsChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IEnumerable<valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem.ActivityInfo>>(this, HandleOnSelectedActivitiesChanged));
                    // The checklist stays in its loading state until the statistics have been read
                    // and the completion callback sets Loading to false.
                    __builder.AddComponentParameter(13, "Loading", Loading);
                    __builder.AddComponentParameter(14, "CheckListContainerCss", "tw-max-h-80");
                    // Each checklist row is drawn by ActivityInfoItem, which receives the
                    // ActivityInfo for that row.
                    __builder.AddAttribute(15, "ChildTemplate", (Microsoft.AspNetCore.Components.RenderFragment<valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem.ActivityInfo>)((item) => (__builder2) => {
                        __builder2.OpenComponent<valdetor.Studio.Blazor.FilterAndCalculatorComponents.ChecklistItem.ActivityInfoItem>(16);
                        __builder2.AddComponentParameter(17, "Info", item);
                        __builder2.CloseComponent();
                    }
                    ));
                    __builder.CloseComponent();
                }

                if (this.SelectedActivities is not null)
                {
                    __builder.OpenElement(18, "div");
                    __builder.AddMarkupContent(19, "<label for=\"masterActivity\">Master Activity</label>\r\n            ");
                    __builder.OpenElement(20, "select");
                    __builder.AddAttribute(21, "id", "masterActivity");
                    __builder.AddAttribute(22, "class", "tw-bg-background tw-text-bodytext tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-p-2 placeholder:tw-text-bodytext/50");
                    // An empty MasterActivity matches the blank hidden option below, so no
                    // activity appears chosen after the master has been cleared.
                    __builder.AddAttribute(23, "value", Operator.MasterActivity);
                    __builder.AddAttribute(24, "onchange", new Action<ChangeEventArgs>(HandleOnMasterActivityChanged));
                    __builder.OpenElement(25, "option");
                    __builder.AddAttribute(26, "class", "tw-hidden");
                    __builder.CloseElement();
                    // The options follow the HashSet's enumeration rather than the case-count
                    // sort, and each option's value is its text, the activity name.
                    foreach (var control in this.SelectedActivities)
                    {
                        __builder.OpenElement(27, "option");
                        __builder.AddContent(28, control.Name);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
