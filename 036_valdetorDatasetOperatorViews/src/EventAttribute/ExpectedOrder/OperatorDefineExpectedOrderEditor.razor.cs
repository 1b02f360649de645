/*
 * Edits the expected activity order of an ordering operator through a drag-sortable list.
 * Initialization assigns a GUID container id and subscribes to sortable events on the session bus.
 * It also seeds the operator's order, using all case-view activities for a new block. The list is
 * rendered inside a div tagged with that id, which ReorderService attaches to after the first
 * render. Reorder events carrying the same id write the new order to the operator, the wrapper's
 * settings and the title. Dispose drops the bus subscriptions.
 */
using FluentValidation;
using FluentValidation.Results;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Enrichment;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace valdetor.DatasetOperatorViews.EventAttribute.ExpectedOrder
{
    public class OperatorDefineExpectedOrderEditor : ValdetorDatasetOperatorEditorBase, IDisposable
    {
        /// <summary>
        /// Drag-grip icon markup emitted verbatim before each activity name; draggable="true" marks
        /// the span as the handle.
        /// </summary>
        private const string DragHandleMarkup =
            "<span class=\"tw-cursor-move block-drag-handle tw-pr-1\" draggable=\"true\">" +
            "<svg class=\"fill-current tw-text-bodytext tw-text-opacity-50 hover:tw-text-opacity-100\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"black\" width=\"24px\" height=\"24px\">" +
            "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>" +
            "<path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path>" +
            "</svg></span>";

        private OperatorDefineExpectedOrder Operator { get; set; }

        private OperatorDefineExpectedOrderValidator Validator { get; set; }

        /// <summary>
        /// The names shown in the list. Reorder events update only the operator's order, so this
        /// list keeps its initial sequence.
        /// </summary>
        public List<string> ValidActivityNames { get; private set; }
        /// <summary>
        /// Ids returned by Subscribe, kept so that Dispose can unsubscribe each of them.
        /// </summary>
        public List<Guid> SubscriptionIds { get; private set; } = new List<Guid>();
        /// <summary>
        /// Ties the rendered container element to ReorderService and to the ListId of incoming
        /// events.
        /// </summary>
        private string ContainerId { get; set; }


        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required Microsoft.JSInterop.IJSRuntime JSRuntime { get; set; }

        [Inject]
        public required DragReorderService ReorderService { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                if (string.IsNullOrEmpty(ContainerId))
                {
                    ContainerId = $"{Guid.NewGuid()}";
                }

                // The bus callback fires for every SortableJSEvent, whichever list raised it, so
                // HandleReorderActivities filters by list id.
                this.SubscriptionIds = new List<Guid>()
                {
                    SessionBus.Subscribe<SortableJSEvent>(async (x) =>
                    {
                        await HandleReorderActivities(x);
                    })
                };

                SetDefaultValuesOnInitialized(DatasetOperatorEditorWrapper.CaseView);
            }

            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        public void Dispose()
        {
            // Without this, the bus would keep invoking handlers on a disposed editor.
            SubscriptionIds?.ForEach(x => SessionBus.Unsubscribe(x));
        }

        /// <summary>
        /// The container element exists in the DOM only after rendering, so the service is attached
        /// on the first render and only once.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                await ReorderService.Create(ContainerId);
            }
        }

        private async Task HandleReorderActivities(SortableJSEvent args)
        {
            try
            {
                // Events from other sortable lists carry a different ListId and are ignored.
                if (ContainerId == args.ListId)
                {
                    await HandleOnActivityOrderChanged(args.ListData);
                }
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void SetDefaultValuesOnInitialized(SuperCaseView caseView)
        {
            this.Validator = new OperatorDefineExpectedOrderValidator();
            this.Operator = DatasetOperatorEditorWrapper.Operator as OperatorDefineExpectedOrder;

            if (this.Operator == null)
            {
                this.Operator = new OperatorDefineExpectedOrder();
            }

            // Only a new block, one with no ExistingBlock, has its order reset to every activity
            // of the case view, or to an empty array without one. An existing block keeps its
            // saved order.
            if (DatasetOperatorEditorWrapper.ExistingBlock == null)
            {
                if (caseView != null)
                {
                    Operator.ExpectedActivityOrder = caseView.GetAllActivities();
                }
                else
                {
                    Operator.ExpectedActivityOrder = Array.Empty<string>();
                }
            }

            SetValidActivityNames(caseView);
        }

        public override void ValidateInputSettings()
        {
            try
            {
                ValidationErrorMessages = new List<string>();
                ValidationResult result = Validator.Validate(Operator);
                if (!result.IsValid)
                {
                    ValidationErrorMessages.AddRange(result.Errors.Select(failure => failure.ErrorMessage));
                }
                NotifyParent(!ValidationErrorMessages.Any());
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        private async void SetValidActivityNames(SuperCaseView caseView)
        {
            if (caseView != null)
            {
                // With a case view, the display list copies the operator's order when present,
                // else all activities. It is then pushed through HandleOnActivityOrderChanged so
                // the wrapper settings and title match. Without a case view, ValidActivityNames
                // stays null and nothing renders.
                if (Operator != null && Operator.ExpectedActivityOrder != null)
                {
                    ValidActivityNames = new List<string>(Operator.ExpectedActivityOrder);
                    await HandleOnActivityOrderChanged(ValidActivityNames.ToArray());
                }
                else
                {
                    ValidActivityNames = new List<string>(caseView.GetAllActivities());
                    await HandleOnActivityOrderChanged(ValidActivityNames.ToArray());
                }
            }
        }

        private async Task HandleOnActivityOrderChanged(string[] values)
        {
            try
            {
                // The operator is updated first, so that the serialized settings string reflects
                // the new order.
                Operator.ExpectedActivityOrder = values;
                DatasetOperatorEditorWrapper.Operator = Operator;
                DatasetOperatorEditorWrapper.Settings = Operator.SaveSettingsToString();

                await AutoGenerateTitle();
            }
            catch (Exception exception)
            {
                RaiseException(exception);
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Both must be set; a null case view leaves ValidActivityNames null, so the editor
            // renders empty.
            if (Operator == null || ValidActivityNames == null)
            {
                return;
            }

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-80 tw-flex tw-flex-col tw-overflow-hidden");
            builder.AddMarkupContent(2, "<span>Expected Activity Order</span>");

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-flex-1 tw-flex-col tw-w-full tw-border tw-rounded tw-mt-2 tw-overflow-y-auto");
            builder.AddAttribute(5, "id", ContainerId);
            builder.AddAttribute(6, "data-list-id", ContainerId);

            foreach (string activityName in ValidActivityNames)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "tw-flex tw-p-1 tw-w-full tw-border-b");
                // Each row's id and data-id are built from the activity name.
                builder.AddAttribute(9, "id", $"activity-name-{activityName}");
                builder.AddAttribute(10, "data-id", activityName);
                builder.AddMarkupContent(11, DragHandleMarkup);
                builder.AddContent(12, activityName);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    internal class OperatorDefineExpectedOrderValidator : AbstractValidator<OperatorDefineExpectedOrder>
    {
        public OperatorDefineExpectedOrderValidator()
        {
            // With CascadeMode.Stop, a null order reports only NotNull. An empty array, such as a
            // new block without a case view, fails NotEmpty.
            RuleFor(f => f.ExpectedActivityOrder).Cascade(CascadeMode.Stop).NotNull().NotEmpty();
        }
    }
}
