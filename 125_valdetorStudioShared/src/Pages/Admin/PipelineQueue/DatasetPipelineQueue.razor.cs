/*
 * Shows recent dataset pipeline queue entries in a grid and opens a dialog with a run's error and
 * output text. OnInitialized only sets the loading flag and an empty dataset map. The first
 * OnAfterRender calls SetData, which fills the working list from the PipelineQueues parameter or
 * from the database, sorts it newest first and looks up the source and target datasets for every
 * queue id in one call. BuildRenderTree places everything inside an AuthorizeView. The render
 * helpers read the shared fields set by SetData, ViewPipelineOutput and ClosePipelineOutput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Localization;
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.DatabaseRepository.Models;
using valdetor.Shared.Services;
using valdetor.Studio;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.Shared.Layout;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using valdetor.Super.Components.Button;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Status;

namespace valdetor.Studio.Shared.Pages.Admin.PipelineQueue
{
    /// <summary>
    /// The route needs LoggedInPolicy. BuildRenderTree also checks DatasetsManagePolicy, and a
    /// signed-in user who fails that check gets an empty page.
    /// </summary>
    [Authorize(Policy = "LoggedInPolicy")]
    [Layout(typeof(ValdetorLayout))]
    [Route("/admin/pipeline-queue")]
    public class DatasetPipelineQueue : ComponentBase
    {
        #region CascadingParameters
        /// <summary>
        /// Supplies the tenant id used for the user lookup and the tenant name used to query queue
        /// items in SetData.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }
        #endregion

        #region Injected Services
        [Inject]
        public required ValdetorDbService DbService { get; set; }
        [Inject]
        public required MessageService MessageService { get; set; }
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
        #endregion

        #region Parameters
        /// <summary>
        /// When a caller supplies this list, SetData shows a copy of it and skips the queue query.
        /// When it is null, the latest items are loaded from the database.
        /// </summary>
        [Parameter]
        public List<TblDatasetPipelineQueue>? PipelineQueues { get; set; } = null;
        #endregion

        #region Properties
        public bool IsLoading { get; private set; }
        /// <summary>
        /// The list that is actually rendered. Its name differs from the parameter only by case.
        /// SetData builds it with ToList, so sorting never reorders the caller's list.
        /// </summary>
        public List<TblDatasetPipelineQueue>? pipelineQueues { get; set; } = null;
        /// <summary>
        /// Filled only when not running on desktop. On desktop, GetUserDisplayName returns the
        /// fixed localized label before it reads this.
        /// </summary>
        private List<UserDisplayName>? Users { get; set; } = null;
        /// <summary>
        /// Keyed by DatasetPipelineQueueId. Either dataset in a pair may be null, and the getters
        /// turn a null dataset into an empty string.
        /// </summary>
        private Dictionary<int, (TblDataset? SourceDataset, TblDataset? TargetDataset)>? DatasetDictionary { get; set; } = null;
        /// <summary>
        /// Error and output text shown in the dialog. ViewPipelineOutput sets them from one row,
        /// and ClosePipelineOutput clears them.
        /// </summary>
        public string? CurrentErrorText { get; private set; } = null;
        public bool ViewPipelineOutputDialog { get; private set; } = false;
        public string? CurrentOutputText { get; private set; } = null;
        #endregion

        #region Initialization
        /// <summary>
        /// Starting with IsLoading true makes the first render show the loading indicator instead
        /// of an empty grid.
        /// </summary>
        protected override void OnInitialized()
        {
            IsLoading = true;
            DatasetDictionary = new Dictionary<int, (TblDataset? SourceDataset, TblDataset? TargetDataset)>();
        }

        /// <summary>
        /// Loading is deferred to after the first render, so the page frame and spinner appear
        /// before the synchronous database calls run.
        /// </summary>
        protected override void OnAfterRender(bool firstRender)
        {
            if (firstRender)
            {
                SetData();
                // Requests another render so the loaded rows replace the spinner. On success
                // SetData has already requested one as well.
                StateHasChanged();
            }
        }

        private void SetData()
        {
            try
            {
                // On desktop there is no tenant user list to load. Names come from the fixed label
                // instead.
                if (!CyraNexStaticInfo.IsDesktop)
                {
                    Users = DbService.Database.Users.GetUserDisplayFromTenant(ApplicationState.GetCurrentTenantId()).ToList();
                }

                if (PipelineQueues != null)
                {
                    // The parameter takes priority. ToList copies it so the sort below works on
                    // the copy only.
                    pipelineQueues = PipelineQueues.ToList();
                }
                else
                {
                    // Queries queue items for the current tenant name with a count argument of 10.
                    pipelineQueues = DbService.Database.DatasetPipelineQueue.GetLatestQueueItems(this.ApplicationState.GetCurrentTenantName(), 10).ToList();
                }
                if (pipelineQueues != null)
                {
                    // Sorted newest first by CreatedDate whichever source filled the list.
                    pipelineQueues = pipelineQueues.OrderByDescending(x => x.CreatedDate).ToList();
                    // One batched lookup for all displayed ids. It replaces the empty map from
                    // OnInitialized.
                    DatasetDictionary = DbService.Database.Datasets.GetDatasetsByQueueIds(pipelineQueues.Select(p => p.DatasetPipelineQueueId).ToArray());
                }

                // Reached only if every step above succeeded. If an exception is thrown, IsLoading
                // stays true, the spinner remains and the error goes to MessageService.
                IsLoading = false;
                StateHasChanged();
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
            }
        }

        /// <summary>
        /// Resolves the creator text in this order: the desktop label, then the navigation entity's
        /// DisplayName, then a match in Users by CreatedBy, then the raw id. For example, CreatedBy
        /// 42 with no navigation and no match yields "42".
        /// </summary>
        private string GetUserDisplayName(TblDatasetPipelineQueue queueItem)
        {
            try
            {
                if (CyraNexStaticInfo.IsDesktop)
                {
                    return L["Admin.Pipeline.DesktopUser"];
                }
                // Off desktop, Users must already be loaded. If it is null, the exception is
                // caught below, the error is shown and the cell renders empty.
                ArgumentNullException.ThrowIfNull(Users, nameof(Users));
                if (queueItem.CreatedByNavigation != null)
                {
                    return queueItem.CreatedByNavigation.DisplayName;
                }
                if (queueItem.CreatedBy.HasValue)
                {
                    var user = Users?.FirstOrDefault(u => u.Id == queueItem.CreatedBy.Value);
                    if (user != null)
                    {
                        return user.DisplayName;
                    }
                }
                // Interpolating a null CreatedBy produces an empty string, so a row with no
                // creator shows a blank cell.
                return $"{queueItem.CreatedBy}";
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the source dataset name for a queue item, or an empty string when the map, the
        /// entry or the source dataset is missing.
        /// </summary>
        private string GetDatasetName(TblDatasetPipelineQueue queueItem)
        {
            try
            {
                if (DatasetDictionary == null)
                {
                    return string.Empty;
                }
                // A missing key yields the default tuple, with both datasets null, so an unknown
                // id falls through to an empty string.
                var pair = DatasetDictionary.GetValueOrDefault(queueItem.DatasetPipelineQueueId);
                if (pair.SourceDataset != null)
                {
                    return pair.SourceDataset.DatasetName;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Mirrors GetDatasetName but reads the target side of the same pair.
        /// </summary>
        private string GetTargetDatasetName(TblDatasetPipelineQueue queueItem)
        {
            try
            {
                if (DatasetDictionary == null)
                {
                    return string.Empty;
                }
                var pair = DatasetDictionary.GetValueOrDefault(queueItem.DatasetPipelineQueueId);
                if (pair.TargetDataset != null)
                {
                    return pair.TargetDataset.DatasetName;
                }
                return string.Empty;
            }
            catch (Exception ex)
            {
                this.MessageService.ShowError(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Copies the row's texts into component fields. The dialog renders from these fields, not
        /// from the row, and ViewPipelineOutputDialog makes RenderAuthorizedContent add the dialog.
        /// </summary>
        private void ViewPipelineOutput(TblDatasetPipelineQueue queueItem)
        {
            CurrentOutputText = queueItem.OutputText;
            CurrentErrorText = queueItem.ErrorText;
            ViewPipelineOutputDialog = true;
            StateHasChanged();
        }

        /// <summary>
        /// Called from the dialog's OnCloseDialog callback and from the footer Close button.
        /// Clearing the flag removes the dialog on the next render.
        /// </summary>
        private void ClosePipelineOutput()
        {
            CurrentOutputText = null;
            CurrentErrorText = null;
            ViewPipelineOutputDialog = false;
            StateHasChanged();
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Seven columns shared by the header and every row so cells line up. The two dataset
        /// columns take 1fr each. Run date, creator, result, duration and the action icon take
        /// 0.5fr each.
        /// </summary>
        private const string GridColumnsStyle = "grid-template-columns: 1fr 1fr 0.5fr 0.5fr 0.5fr 0.5fr 0.5fr;";

        /// <summary>
        /// Sequence numbers are fixed literals across all helpers. NotAuthorized uses 131 so it
        /// does not collide with numbers used inside the authorized content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "DatasetsManagePolicy");
            // The authorization state is ignored. The fragment simply runs RenderAuthorizedContent
            // on the builder it is given.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(authState => RenderAuthorizedContent));
            builder.AddAttribute(131, "NotAuthorized", (RenderFragment<AuthenticationState>)(authState => emptyBuilder => { }));
            builder.CloseComponent();
        }

        private void RenderAuthorizedContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-p-3 tw-space-y-3 tw-w-full tw-h-full tw-flex tw-flex-col tw-overflow-hidden tw-font-Poppins");

            builder.OpenComponent<TitleBarHeader>(5);
            builder.AddComponentParameter(6, "Title", L["Admin.Pipeline.QueueTitle"].Value);
            builder.AddAttribute(7, "TitleIconContent", (RenderFragment)(iconBuilder =>
                iconBuilder.AddMarkupContent(8, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-5 tw-w-5 tw-fill-current\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-4.006 0-7.267 3.141-7.479 7.092-2.57.463-4.521 2.706-4.521 5.408 0 3.037 2.463 5.5 5.5 5.5h13c3.037 0 5.5-2.463 5.5-5.5 0-2.702-1.951-4.945-4.521-5.408-.212-3.951-3.473-7.092-7.479-7.092zm-4 24v-2h3v-2h2v2h3v2h-8zm9-2v2h3v-2h-3zm-10 0h-3v2h3v-2z\"></path></svg>")));
            builder.CloseComponent();

            // While loading, only the header bar and a centered loading component are shown.
            if (IsLoading)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "tw-flex tw-flex-1");
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full tw-items-center tw-justify-center");
                builder.OpenComponent<SuperLoadingComponent>(13);
                builder.AddComponentParameter(14, "Text", L["Common.Loading"].Value);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "tw-grow tw-w-full tw-flex tw-flex-col tw-space-y-3 tw-font-Poppins tw-overflow-hidden");
                // If pipelineQueues is still null, the content container renders empty, with
                // neither the table nor the empty-queue message.
                if (pipelineQueues != null)
                {
                    if (pipelineQueues.Any())
                    {
                        RenderQueueTable(builder, pipelineQueues);
                    }
                    else
                    {
                        RenderEmptyQueue(builder);
                    }
                }
                builder.CloseElement();
            }

            // Closes the page container. The dialog is added after it as a sibling, outside the
            // scrolling area.
            builder.CloseElement();

            if (ViewPipelineOutputDialog)
            {
                RenderOutputDialog(builder);
            }
        }

        /// <summary>
        /// Builds an outer card, a rounded divided box and an inner scroll area. The header row is
        /// sticky at the top of the scroll area, so it stays visible while the rows scroll.
        /// </summary>
        private void RenderQueueTable(RenderTreeBuilder builder, List<TblDatasetPipelineQueue> queueItems)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "tw-w-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg  tw-bg-containerwrapper-alternate  tw-overflow-hidden tw-shadow-inner tw-h-full");
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "tw-w-full tw-h-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-lg tw-divide-y tw-overflow-hidden");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "tw-grow tw-w-full tw-flex tw-flex-col  tw-font-Poppins tw-rounded-b-lg tw-overflow-y-auto tw-divide-y");

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-bold tw-text-sm tw-bg-background tw-sticky tw-top-0");
            builder.AddAttribute(25, "style", GridColumnsStyle);
            builder.OpenElement(26, "div");
            builder.AddContent(27, L["Admin.Pipeline.SourceDataset"].Value);
            builder.CloseElement();
            builder.OpenElement(29, "div");
            builder.AddContent(30, L["Admin.Pipeline.TargetDataset"].Value);
            builder.CloseElement();
            builder.OpenElement(32, "div");
            builder.AddContent(33, L["Admin.Pipeline.RunDate"].Value);
            builder.CloseElement();
            builder.OpenElement(35, "div");
            builder.AddContent(36, L["Admin.Pipeline.CreatedBy"].Value);
            builder.CloseElement();
            builder.OpenElement(38, "div");
            builder.AddContent(39, L["Admin.Pipeline.Result"].Value);
            builder.CloseElement();
            builder.OpenElement(41, "div");
            builder.AddContent(42, L["Admin.Pipeline.DurationSeconds"].Value);
            builder.CloseElement();
            // Empty header cell for the seventh, action column, so the header fills the same grid
            // as the rows.
            builder.AddMarkupContent(44, "<div class=\"tw-bg-background\">&nbsp;</div>");
            builder.CloseElement();

            // Null entries in the list are skipped rather than rendered as blank rows.
            foreach (var pipeline in queueItems)
            {
                if (pipeline != null)
                {
                    RenderQueueRow(builder, pipeline);
                }
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Every row reuses the same sequence numbers and sets no key, so the renderer matches rows
        /// to earlier renders by their position in the list.
        /// </summary>
        private void RenderQueueRow(RenderTreeBuilder builder, TblDatasetPipelineQueue pipeline)
        {
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "tw-grid tw-gap-3 tw-items-center tw-py-3 tw-px-6 tw-font-medium tw-text-xs tw-bg-background");
            builder.AddAttribute(47, "style", GridColumnsStyle);
            builder.OpenElement(48, "div");
            builder.AddContent(49, GetDatasetName(pipeline));
            builder.CloseElement();
            builder.OpenElement(51, "div");
            builder.AddContent(52, GetTargetDatasetName(pipeline));
            builder.CloseElement();
            builder.OpenElement(54, "div");
            // Cast to object so the AddContent object overload formats the value with its string
            // conversion.
            builder.AddContent(55, (object)pipeline.CreatedDate);
            builder.CloseElement();
            builder.OpenElement(57, "div");
            builder.AddContent(58, GetUserDisplayName(pipeline));
            builder.CloseElement();
            builder.OpenElement(60, "div");
            builder.AddContent(61, pipeline.RunResult);
            builder.CloseElement();
            builder.OpenElement(63, "div");
            builder.AddContent(64, (object)pipeline.RunSeconds);
            builder.CloseElement();

            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "tw-flex tw-px-4 tw-space-x-6 tw-items-center tw-justify-center tw-text-secondary");
            // The view icon appears only when the run has non-blank error or output text.
            // Otherwise the cell stays empty but still fills the grid column.
            if (!string.IsNullOrWhiteSpace(pipeline.ErrorText) || !string.IsNullOrWhiteSpace(pipeline.OutputText))
            {
                builder.OpenElement(68, "svg");
                // The lambda captures this row's item, so clicking opens the dialog with that
                // row's texts.
                builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewPipelineOutput(pipeline)));
                builder.AddAttribute(70, "class", "tw-w-5 tw-h-5 tw-cursor-pointer hover:tw-text-primary");
                builder.AddAttribute(71, "fill", "currentColor");
                builder.AddAttribute(72, "clip-rule", "evenodd");
                builder.AddAttribute(73, "fill-rule", "evenodd");
                builder.AddAttribute(74, "stroke-linejoin", "round");
                builder.AddAttribute(75, "stroke-miterlimit", "2");
                builder.AddAttribute(76, "viewBox", "0 0 24 24");
                builder.AddAttribute(77, "xmlns", "http://www.w3.org/2000/svg");
                builder.OpenElement(78, "title");
                builder.AddContent(79, L["Admin.Pipeline.ViewOutput"].Value);
                builder.CloseElement();
                // Inline path data for the view-output icon.
                builder.AddMarkupContent(80, "<path d=\"m15.985 17.031c-1.479 1.238-3.384 1.985-5.461 1.985-4.697 0-8.509-3.812-8.509-8.508s3.812-8.508 8.509-8.508c4.695 0 8.508 3.812 8.508 8.508 0 2.078-.747 3.984-1.985 5.461l4.749 4.75c.146.146.219.338.219.531 0 .587-.537.75-.75.75-.192 0-.384-.073-.531-.22zm-5.461-13.53c-3.868 0-7.007 3.14-7.007 7.007s3.139 7.007 7.007 7.007c3.866 0 7.007-3.14 7.007-7.007s-3.141-7.007-7.007-7.007zm.741 8.499h-4.5c-.414 0-.75.336-.75.75s.336.75.75.75h4.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm3-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75zm0-2.5h-7.5c-.414 0-.75.336-.75.75s.336.75.75.75h7.5c.414 0 .75-.336.75-.75s-.336-.75-.75-.75z\" fill-rule=\"nonzero\"></path>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderEmptyQueue(RenderTreeBuilder builder)
        {
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "tw-w-full tw-h-full tw-flex tw-flex-col tw-p-3 tw-rounded-lg tw-divide-y tw-bg-containerwrapper-alternate tw-overflow-y-auto tw-shadow-inner");
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-space-y-2 tw-items-center tw-justify-center");
            builder.AddMarkupContent(85, "<svg xmlns=\"http://www.w3.org/2000/svg\" class=\"tw-object-contain tw-h-8 tw-w-8 tw-fill-current\" fill=\"currentColor\" viewBox=\"0 0 24 24\"><path d=\"M12 0c-4.006 0-7.267 3.141-7.479 7.092-2.57.463-4.521 2.706-4.521 5.408 0 3.037 2.463 5.5 5.5 5.5h13c3.037 0 5.5-2.463 5.5-5.5 0-2.702-1.951-4.945-4.521-5.408-.212-3.951-3.473-7.092-7.479-7.092zm-4 24v-2h3v-2h2v2h3v2h-8zm9-2v2h3v-2h-3zm-10 0h-3v2h3v-2z\"></path></svg>");
            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "tw-text-secondary tw-font-Poppins tw-font-semibold");
            builder.AddContent(88, L["Admin.Pipeline.NothingInQueue"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The dialog is built only while ViewPipelineOutputDialog is true, and IsDialogShown is
        /// always passed as true. Closing works by clearing the flag so the dialog is no longer
        /// rendered. With the built-in close button hidden, OnCloseDialog and the footer button are
        /// the ways to close it.
        /// </summary>
        private void RenderOutputDialog(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SuperDialog>(89);
            builder.AddComponentParameter(90, "IsDialogShown", true);
            builder.AddComponentParameter(91, "Width", "90%");
            builder.AddComponentParameter(92, "Height", "95%");
            builder.AddComponentParameter(93, "HideCloseButton", true);
            builder.AddComponentParameter(94, "OnCloseDialog", EventCallback.Factory.Create(this, ClosePipelineOutput));
            builder.AddAttribute(95, "Header", (RenderFragment)(headerBuilder =>
            {
                headerBuilder.OpenElement(96, "div");
                headerBuilder.AddAttribute(97, "class", "tw-font-Poppins tw-font-semibold tw-text-xl");
                headerBuilder.AddContent(98, L["Admin.Pipeline.ErrorOutputTitle"].Value);
                headerBuilder.CloseElement();
            }));
            builder.AddAttribute(99, "Body", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenElement(100, "div");
                bodyBuilder.AddAttribute(101, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
                bodyBuilder.OpenElement(102, "div");
                bodyBuilder.AddAttribute(103, "class", "tw-h-full tw-w-full tw-flex tw-flex-col tw-overflow-hidden");
                bodyBuilder.OpenElement(104, "div");
                bodyBuilder.AddAttribute(105, "class", "tw-w-full tw-h-full tw-overflow-y-auto");
                // The error and output sections are independent. Either one, both (error first) or
                // neither can appear, depending on which texts are non-blank.
                if (!string.IsNullOrWhiteSpace(CurrentErrorText))
                {
                    bodyBuilder.OpenElement(106, "div");
                    bodyBuilder.AddAttribute(107, "class", "tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary");
                    bodyBuilder.AddContent(108, L["Admin.Pipeline.PipelineErrors"].Value);
                    bodyBuilder.CloseElement();
                    bodyBuilder.OpenElement(109, "textarea");
                    bodyBuilder.AddAttribute(110, "type", "text");
                    bodyBuilder.AddAttribute(111, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-flex-1 tw-p-2 tw-resize-none");
                    bodyBuilder.AddAttribute(112, "rows", "12");
                    // The text is added as element content, so it is rendered as text inside the
                    // textarea rather than parsed as markup.
                    bodyBuilder.AddContent(113, CurrentErrorText);
                    bodyBuilder.CloseElement();
                }
                if (!string.IsNullOrWhiteSpace(CurrentOutputText))
                {
                    bodyBuilder.OpenElement(114, "div");
                    bodyBuilder.AddAttribute(115, "class", "tw-text-xl tw-font-bold  tw-pb-4 tw-text-primary");
                    bodyBuilder.AddContent(116, L["Admin.Pipeline.PipelineOutput"].Value);
                    bodyBuilder.CloseElement();
                    bodyBuilder.OpenElement(117, "textarea");
                    bodyBuilder.AddAttribute(118, "type", "text");
                    bodyBuilder.AddAttribute(119, "class", "tw-rounded-lg focus:tw-ring-0 focus:tw-border-containerwrapper  tw-w-full tw-flex-1 tw-p-2 tw-resize-none");
                    bodyBuilder.AddAttribute(120, "rows", "12");
                    bodyBuilder.AddContent(121, CurrentOutputText);
                    bodyBuilder.CloseElement();
                }
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
                bodyBuilder.CloseElement();
            }));
            builder.AddAttribute(122, "Footer", (RenderFragment)(footerBuilder =>
            {
                footerBuilder.OpenElement(123, "div");
                footerBuilder.AddAttribute(124, "class", "tw-w-full tw-flex tw-space-x-2 tw-justify-end");
                footerBuilder.OpenComponent<SuperButton>(125);
                // Uses the same ClosePipelineOutput handler as OnCloseDialog, so both paths reset
                // the same state.
                footerBuilder.AddComponentParameter(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePipelineOutput));
                footerBuilder.AddComponentParameter(127, "ButtonStyle", ButtonStyle.Outline);
                footerBuilder.AddComponentParameter(128, "ButtonClassColor", "danger");
                footerBuilder.AddAttribute(129, "ChildContent", (RenderFragment)(contentBuilder =>
                    contentBuilder.AddContent(130, L["Action.Close"].Value)));
                footerBuilder.CloseComponent();
                footerBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
        #endregion
    }
}
