/*
 * Shows a dropdown of saved column views and, on request, a dialog for managing them, and shows
 * either only to users who meet the "ManageTenantsPolicy" authorization policy. The dropdown's
 * callbacks drive the component's state. Picking a view stores it in SelectedView and sends its
 * deserialized JSON settings to the parent. New and Edit set Mode and turn on the dialog flag.
 * ViewsChanged caches the dropdown's views in ViewList. The dialog reads ViewList, SelectedView
 * and Mode when it renders, so each handler sets them before the render that follows it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.DatasetAttributeView.Components;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using valdetor.Super.Components.Grid.SuperDataTable;
using valdetor.Engine.Model.Super;
using valdetor.Shared.Enums;

namespace valdetor.Studio.DatasetAttributeView
{

    /// <summary>
    /// Target type for the JSON stored in a view's ViewSettings. DataColumnSettings starts as an
    /// empty list, so it stays non-null when the JSON leaves that property out, while ColumnNames
    /// stays null unless the JSON supplies it.
    /// </summary>
    public class DatasetAttributeViewSettings
    {
        public DatasetAttributeViewSettings()
        {
            DataColumnSettings = new List<SuperDataTableColumnFormatter>();
        }
        public List<string> ColumnNames { get; set; }
        public List<SuperDataTableColumnFormatter> DataColumnSettings { get; set; }
    }

    public class ViewManagementComponent : ComponentBase
    {
        [Parameter]
        public SuperCaseView CaseView { get; set; }

        [Parameter]
        public Guid DatasetId { get; set; }

        [Parameter]
        public Guid UserId { get; set; }

        [Parameter]
        public EventCallback<DatasetAttributeViewSettings> OnViewChanged { get; set; }

        [Parameter]
        public EventCallback OnAdd { get; set; }

        /// <summary>
        /// Changed only by the dropdown and Edit handlers, and passed to the dialog each time it is
        /// rendered.
        /// </summary>
        public TblDatasetAttributeView SelectedView { get; private set; }
        public ViewManageMode Mode { get; private set; }

        [Parameter]
        public EDataViewType ViewType { get; set; }

        [Parameter]
        public string ButtonTextCss { get; set; }

        [Parameter]
        public string DropdownContainerCss { get; set; }
        private bool ShowViewManagementDialog { get; set; }

        /// <summary>
        /// Null until the dropdown raises ViewsChanged, so the dialog can receive null if it opens
        /// before then.
        /// </summary>
        private Dictionary<string, TblDatasetAttributeView> ViewList { get; set; }

        protected override void OnInitialized()
        {
            // Ensure that the view management dialog is shown or hidden as needed
            ShowViewManagementDialog = false;
        }

        /// <summary>
        /// Mode is set before the dialog flag so that the render after this callback builds the
        /// dialog in Add mode. The parent's OnAdd is awaited only after that state is in place.
        /// </summary>
        async Task HandleOnAddClicked()
        {
            Mode = ViewManageMode.Add;

            // Ensure that the view management dialog is shown
            ShowViewManagementDialog = true;

            await OnAdd.InvokeAsync();
        }

        void HandleOnEditClicked()
        {
            Mode = ViewManageMode.Edit;

            // Ensure that the view management dialog is shown
            ShowViewManagementDialog = true;

            // With no view selected, Edit falls back to the entry at index 1, but only when
            // ViewList holds at least two views. For keys A, B and C it selects B. With a single
            // entry, SelectedView stays null and the dialog opens without a view.
            if (SelectedView == null)
            {
                if (ViewList != null && ViewList.Any() && ViewList.Keys.Count > 1)
                {
                    // The dialog populates from the SelectedView parameter, so a view has to be selected here
                    if (ViewList.Keys.ElementAt(1) is string key && ViewList.TryGetValue(key, out var selectedView))
                    {
                        SelectedView = selectedView;
                    }
                }
            }
        }

        async Task HandleOnViewChanged(TblDatasetAttributeView args)
        {
            // Set even when args is null, so clearing the dropdown also clears the selection the
            // dialog sees.
            SelectedView = args;
            if (args != null)
            {
                DatasetAttributeViewSettings viewSettings =
                    JsonSerializer.Deserialize<DatasetAttributeViewSettings>(args.ViewSettings);
                await OnViewChanged.InvokeAsync(viewSettings);
            }
            else
            {
                // Tells the parent that no view is selected, instead of passing empty settings.
                await OnViewChanged.InvokeAsync(null);
            }
        }

        /// <summary>
        /// Stores the dictionary reference that the dialog gets as its ViewList on the next render.
        /// </summary>
        void HandleOnViewsChanged(Dictionary<string, TblDatasetAttributeView> eventArgs)
        {
            ViewList = eventArgs;
        }

        void HandleOnViewDialogClose()
        {
            // Hide the view management dialog
            ShowViewManagementDialog = false;
        }

        /// <summary>
        /// The sequence numbers 0 to 21 are fixed literals, because Blazor's render-tree diff
        /// matches elements across renders by these numbers.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "ManageTenantsPolicy");
            // Nothing is rendered for unauthorized users, since only an Authorized fragment is
            // supplied.
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => authorizedBuilder =>
            {
                authorizedBuilder.OpenComponent<ColumnOptionsDropdownMenu>(3);
                authorizedBuilder.AddComponentParameter(4, "DatasetId", DatasetId);
                authorizedBuilder.AddComponentParameter(5, "OnColumnOptionSelected",
                    EventCallback.Factory.Create<TblDatasetAttributeView>(this, new Func<TblDatasetAttributeView, Task>(HandleOnViewChanged)));
                authorizedBuilder.AddComponentParameter(6, "OnNew",
                    EventCallback.Factory.Create(this, new Func<Task>(HandleOnAddClicked)));
                authorizedBuilder.AddComponentParameter(7, "OnEdit",
                    EventCallback.Factory.Create(this, new Action(HandleOnEditClicked)));
                authorizedBuilder.AddComponentParameter(8, "ViewsChanged",
                    EventCallback.Factory.Create<Dictionary<string, TblDatasetAttributeView>>(this, new Action<Dictionary<string, TblDatasetAttributeView>>(HandleOnViewsChanged)));
                authorizedBuilder.AddComponentParameter(9, "ViewType", ViewType);
                authorizedBuilder.AddComponentParameter(10, "ButtonTextCss", ButtonTextCss);
                authorizedBuilder.AddComponentParameter(11, "DropdownContainerCss", DropdownContainerCss);
                authorizedBuilder.CloseComponent();

                // The dialog is in the render tree only while this flag is true. Closing it
                // removes the dialog component, so each open builds it again from the current
                // parameters.
                if (ShowViewManagementDialog)
                {
                    authorizedBuilder.OpenComponent<ViewManagementDialog>(12);
                    authorizedBuilder.AddComponentParameter(13, "CaseView", CaseView);
                    authorizedBuilder.AddComponentParameter(14, "DatasetId", DatasetId);
                    authorizedBuilder.AddComponentParameter(15, "UserId", UserId);
                    authorizedBuilder.AddComponentParameter(16, "ViewList", ViewList);
                    authorizedBuilder.AddComponentParameter(17, "SelectedView", SelectedView);
                    authorizedBuilder.AddComponentParameter(18, "OnCloseDialog",
                        EventCallback.Factory.Create(this, new Action(HandleOnViewDialogClose)));
                    authorizedBuilder.AddComponentParameter(19, "Width", "60%");
                    authorizedBuilder.AddComponentParameter(20, "DataViewType", (EDataViewType?)ViewType);
                    authorizedBuilder.AddComponentParameter(21, "ManageMode", (ViewManageMode?)Mode);
                    authorizedBuilder.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }
    }
}
