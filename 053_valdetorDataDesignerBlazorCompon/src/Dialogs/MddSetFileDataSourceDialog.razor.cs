/*
 * Shows a dialog for picking one ETL data source for a file and reports the chosen name to the
 * parent. Whenever parameters arrive while IsOpen is true, the selection and error are cleared and
 * the data sources are reloaded from the active project's tenant database. Changes in the select
 * element update _selectedDataSourceName. Apply raises OnDataSourceSet with that name and then
 * OnClose, while Cancel or closing the dialog raises only OnClose. The markup is built by hand
 * with RenderTreeBuilder, and the body and footer are handed to MddDialog as fragments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs
{
    public class MddSetFileDataSourceDialog : ComponentBase
    {
        [Parameter] public bool IsOpen { get; set; }
        [Parameter] public FileInfo? File { get; set; }
        [Parameter] public EventCallback OnClose { get; set; }
        [Parameter] public EventCallback<string?> OnDataSourceSet { get; set; }
        [Inject] private MddProjectState ProjectState { get; set; } = default!;

        private List<TblEtlDatasource> _dataSources = new();
        private string? _selectedDataSourceName;
        private string? _errorMessage;

        /// <summary>
        /// Runs each time the framework sets parameters, not just on first open, so any parameter
        /// update while open drops the current choice and re-queries the repository.
        /// </summary>
        protected override void OnParametersSet()
        {
            if (IsOpen)
            {
                _selectedDataSourceName = null;
                _errorMessage = null;
                LoadDataSources();
            }
        }

        /// <summary>
        /// Any repository failure is caught and shown under the select rather than thrown. With no
        /// active project the method returns early and leaves _dataSources as the previous load
        /// left it.
        /// </summary>
        private void LoadDataSources()
        {
            try
            {
                var project = ProjectState.ActiveProject;
                if (project == null)
                    return;

                var repo = new EtlDatasourceRepository(project.GetTenantDatabase());
                // ToList materializes the results once, so RenderBody's loop does not enumerate
                // the repository on every render.
                _dataSources = repo.GetAllDataSources().ToList();
            }
            catch (Exception ex)
            {
                _errorMessage = ex.Message;
            }
        }

        private void HandleDataSourceChanged(ChangeEventArgs e)
        {
            // Stores the selected option's value as text. A null Value stays null, which Apply and
            // the Apply button's Disabled flag both treat as no selection.
            _selectedDataSourceName = e.Value?.ToString();
        }

        private async Task Apply()
        {
            // Repeats the Disabled check on the Apply button, so an empty selection never reaches
            // the parent.
            if (string.IsNullOrEmpty(_selectedDataSourceName))
                return;

            // The name is delivered before OnClose, so the parent has it when it handles the
            // close.
            await OnDataSourceSet.InvokeAsync(_selectedDataSourceName);
            await OnClose.InvokeAsync();
        }

        private async Task Close()
        {
            await OnClose.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers 0–5 and 31 belong to this method and 6–30 to RenderBody. Each
            // source position needs a distinct, fixed number so the renderer's diff matches frames
            // across renders.
            builder.OpenComponent<MddDialog>(0);
            builder.AddComponentParameter(1, "IsOpen", IsOpen);
            builder.AddComponentParameter(2, "Title", "Set Data Source");
            builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(4, "WidthClass", "tw-w-[400px]");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)RenderBody);
            builder.AddAttribute(31, "Footer", (RenderFragment)RenderFooter);
            builder.CloseComponent();
        }

        private void RenderBody(RenderTreeBuilder builder)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");

            // The file line is shown only when a FileInfo was passed in.
            if (File != null)
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tw-text-neutral-400 tw-text-xs");
                builder.AddMarkupContent(10, "\r\n                    File: ");
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "class", "tw-text-neutral-200");
                builder.AddContent(13, File.Name);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(14, "div");
            builder.AddMarkupContent(15, "<label class=\"tw-text-neutral-400 tw-text-xs tw-block tw-mb-1\">Data Source</label>\r\n                ");
            builder.OpenElement(16, "select");
            builder.AddAttribute(17, "class", "tw-w-full tw-bg-neutral-800 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-1.5 tw-text-neutral-200 tw-text-sm focus:tw-border-accent focus:tw-outline-none");
            builder.AddAttribute(18, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleDataSourceChanged));

            // The placeholder option comes first, so a fresh dialog shows no data source chosen.
            builder.OpenElement(19, "option");
            builder.AddAttribute(20, "value");
            builder.AddContent(21, "-- Select a data source --");
            builder.CloseElement();

            foreach (var dataSource in _dataSources)
            {
                builder.OpenElement(22, "option");
                // Only DatasourceName is used as the option value, so the type shown in the label,
                // as in "Name (Type)", never reaches the parent.
                builder.AddAttribute(23, "value", dataSource.DatasourceName);
                builder.AddContent(24, dataSource.DatasourceName);
                builder.AddContent(25, " (");
                builder.AddContent(26, dataSource.DatasourceType);
                builder.AddContent(27, ")");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            // The error block sits below the select and appears only for a non-empty message.
            if (!string.IsNullOrEmpty(_errorMessage))
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "tw-text-red-400 tw-text-xs");
                builder.AddContent(30, _errorMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenderFooter(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MddButton>(32);
            builder.AddComponentParameter(33, "Appearance", MddButtonAppearance.Neutral);
            builder.AddComponentParameter(34, "OnClick", EventCallback.Factory.Create(this, Close));
            builder.AddAttribute(35, "ChildContent", (RenderFragment)(content => content.AddContent(36, "Cancel")));
            builder.CloseComponent();

            builder.AddMarkupContent(37, "\r\n        ");

            builder.OpenComponent<MddButton>(38);
            builder.AddComponentParameter(39, "Appearance", MddButtonAppearance.Accent);
            builder.AddComponentParameter(40, "OnClick", EventCallback.Factory.Create(this, Apply));
            // Recomputed on every render, so the button enables as soon as HandleDataSourceChanged
            // stores a non-empty name.
            builder.AddComponentParameter(41, "Disabled", string.IsNullOrEmpty(_selectedDataSourceName));
            builder.AddAttribute(42, "ChildContent", (RenderFragment)(content => content.AddContent(43, "Apply")));
            builder.CloseComponent();
        }
    }
}
