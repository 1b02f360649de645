/*
 * Renders the header strip of one enrichment block in a dataset panel. The strip holds a drag
 * handle, a type icon, the title, an execution-status icon, an optional error icon and a dropdown
 * menu of block commands, with the block's parameter summary underneath. During initialization it
 * asks ValdetorViewFactory for the mapper matching the block's operator name, takes the icon from
 * the mapper's BlockType, and instantiates the mapper's editor type to build BlockParameters. Menu
 * clicks do no work here except package upload; they are forwarded as EOperatorBlockCommand values
 * through OnBlockHeaderCommand.
 */
using valdetor.ComponentBus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.BlockViews.CommonViews.Errors;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Enrichment.Operators.AI;
using valdetor.Engine.Enrichment.Operators.Python;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.Shared.Resources;
using valdetor.Studio.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using valdetor.Engine.Storage;

namespace valdetor.Studio.Shared.Pages.DerivedAttributes
{
    /// <summary>
    /// The render tree is built by hand in BuildRenderTree, not from markup, and nothing is
    /// rendered until Block is set.
    /// </summary>
    public class ValdetorDatasetBlockPanelHeaderComponent : ComponentBase
    {
        #region CascadeParameters
        /// <summary>
        /// Supplies IsWarning, HasError and ErrorMessage for the error icon, and
        /// DatasetNotebookComponent, which receives uploaded packages.
        /// </summary>
        [CascadingParameter]
        public required ValdetorDatasetBlockPanelComponent PanelComponent { get; set; }
        /// <summary>
        /// Used only for the current tenant name and project id, which locate the temp folder for
        /// uploaded packages.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }
        #endregion

        #region Inject
        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }
        [Inject]
        public required ISessionBus SessionBus { get; set; }
        [Inject]
        public required ILogger<ValdetorDatasetBlockPanelHeaderComponent> Log { get; set; }
        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }
        [Inject]
        public required MessageService MessageService { get; set; }
        #endregion

        #region Parameters

        /// <summary>
        /// When null, BuildRenderTree renders nothing and every mapper lookup is made with a null
        /// operator name.
        /// </summary>
        [Parameter] public EnrichmentBlock? Block { get; set; }
        /// <summary>
        /// Receives every menu command except package upload, which HandleUploadPackage handles in
        /// this class.
        /// </summary>
        [Parameter] public EventCallback<EOperatorBlockCommand> OnBlockHeaderCommand { get; set; }
        [Parameter] public EventCallback OnReOrderStart { get; set; }
        /// <summary>
        /// When true, the drag handle and the insert, copy, package and enable/disable items are
        /// hidden; Edit, Show data and Delete stay available.
        /// </summary>
        [Parameter] public bool ReadOnlyMode { get; set; } = false;
        /// <summary>
        /// Mini mode uses smaller text and spacing, omits the error icon and asks the parameter
        /// view for its compact form.
        /// </summary>
        [Parameter] public bool MiniMode { get; set; } = false;

        #endregion Parameters

        #region Variables and fields

        /// <summary>
        /// Stays null until SetBlockParamters finds a usable editor type; the parameter view is
        /// rendered with whatever value it holds.
        /// </summary>
        public Dictionary<string, object?>? BlockParameters { get; set; } = null;
        public System.Guid SubscriptionId { get; set; }
        /// <summary>
        /// Left null if no mapper is found for the operator, so the icon element then carries only
        /// the base and text-size classes.
        /// </summary>
        public string BlockHeaderIcon { get; set; }
        public EBlockType BlockType { get; set; }
        public bool MenuDropdownVisible { get; set; } = false;

        /// <summary>
        /// 1073741824 bytes is 1024 × 1024 × 1024. The value is both the size check and the read
        /// limit passed to OpenReadStream, and the warning text shows 1073741824 / 1024 / 1024 =
        /// 1024.
        /// </summary>
        public long PackageMaxFileSize { get; private set; } = 1073741824L; // 1GB
        public bool ShowDownloadPackage { get; private set; } = false;
        public bool ShowUploadPackage { get; private set; } = false;
        public bool IsBlockDisabled => Block?.IsDisabled ?? false;
        /// <summary>
        /// Filled by the reference capture in BuildRenderTree, so it is null before the first
        /// render.
        /// </summary>
        public ValdetorDropdown? ValdetorDropdownRef { get; set; }

        #endregion


        /// <summary>
        /// Blazor calls this synchronous hook before OnInitializedAsync, so the collapse-content
        /// step runs before the parameters and icon are set.
        /// </summary>
        protected override void OnInitialized()
        {
            SetCollapseContent();
        }
        protected override async Task OnInitializedAsync()
        {
            // Awaited first, so BlockParameters is already built when the first render after
            // initialization uses it.
            await SetBlockParamters(Block);
            ShowDownloadPackage = IsPythonBlock();
            ShowUploadPackage = IsAIBlock();

            // Looks up the same mapper again here to choose the header icon; a failed lookup is
            // only logged and the block still renders.
            ValdetorViewMapper? mapper = ValdetorViewFactory?.GetMapper(Block?.Operator?.OperatorName);
            if (mapper != null)
            {
                BlockType = mapper.BlockType;
                // Any block type not listed maps to an empty string, which leaves just the base
                // icon classes.
                BlockHeaderIcon = BlockType switch
                {
                    EBlockType.Processing => "fas fa-broom",
                    EBlockType.DataEnrichment => "fab fa-usb",
                    EBlockType.Statistics => "fas fa-chart-line",
                    EBlockType.Other => "fas fa-question",
                    EBlockType.TaskManagement => "fa-solid fa-list-check",
                    EBlockType.DurationPrediction => "fas fa-clock",
                    _ => string.Empty
                };
            }
            else
            {
                Log?.LogError($"Mapper not found for {Block?.Operator?.OperatorName}.{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }


        }

        /// <summary>
        /// True only when the operator is an OperatorAICasePrediction; this is the only case that
        /// gets the upload menu item.
        /// </summary>
        private bool IsAIBlock()
        {
            return (object)Block?.Operator is OperatorAICasePrediction;
        }

        /// <summary>
        /// Rebuilds the parameter summary from the block passed in, which lets the header show
        /// parameters after an execution.
        /// </summary>
        private async void Block_ExecutedEvent(EnrichmentBlock executedBlock)
        {
            await SetBlockParamters(executedBlock);
        }

        /// <summary>
        /// The editor type is taken from the mapper of this component's own Block, but
        /// GetParameters is called with the block argument. Both the first build and the rebuild
        /// after execution go through here. A failure in GetParameters is logged and replaced by a
        /// placeholder, while a failure anywhere else is logged and leaves BlockParameters
        /// unchanged.
        /// </summary>
        private async Task SetBlockParamters(EnrichmentBlock? block)
        {
            try
            {
                var mapper = ValdetorViewFactory?.GetMapper(Block?.Operator?.OperatorName);
                // A parameter dictionary is built only for a real editor type that derives from
                // ValdetorDatasetOperatorEditorBase. Otherwise BlockParameters keeps its previous
                // value, which starts as null.
                if (mapper?.EditorType != null
                    && mapper.EditorType != typeof(ErrorEditor)
                    && mapper.EditorType.IsSubclassOf(typeof(ValdetorDatasetOperatorEditorBase)))
                {
                    // A fresh editor instance is created only to call GetParameters, so the editor
                    // type needs a public parameterless constructor; otherwise Activator throws
                    // and the outer catch logs it.
                    if (Activator.CreateInstance(mapper.EditorType) is ValdetorDatasetOperatorEditorBase activatorInstance)
                    {
                        try
                        {
                            BlockParameters = activatorInstance.GetParameters(block);
                        }
                        catch (Exception ex)
                        {
                            Log.LogError(ex, "SetBlockParamters Error");
                            // Replaces the summary with a one-entry dictionary keyed "Error" with
                            // an empty value, so the parameter view still gets a non-null
                            // dictionary.
                            BlockParameters = new Dictionary<string, object?>()
                            {
                                { "Error", "" }
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log?.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
            // The 1 ms delay makes the method yield before InvokeAsync queues StateHasChanged on
            // the renderer's dispatcher, even when every earlier step completed synchronously.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);

        }
        /// <summary>
        /// Runs from the synchronous OnInitialized hook, so any exception is caught and logged here
        /// rather than failing initialization.
        /// </summary>
        private void SetCollapseContent()
        {
            try
            {
                var mapper = ValdetorViewFactory?.GetMapper(Block?.Operator?.OperatorName);
                if (mapper != null && mapper.ViewType == typeof(EnrichmentErrorDisplay))
                {
                    if (mapper.ViewType != null && 
                        Activator.CreateInstance(mapper.ViewType) is ValdetorDatasetOperatorViewBase activatorInstance)
                    {
                    }
                }
                // The returned task is discarded because this method is synchronous, so the
                // rerender request is not awaited.
                _ = InvokeAsync(StateHasChanged);
            }
            catch (Exception ex)
            {
                Log?.LogError(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
        }

        /// <summary>
        /// Example: with a created date only, the text is the "Enrichment.DateCreated" label, a
        /// space and the date. A modified date adds a second line with the
        /// "Enrichment.DateModified" label.
        /// </summary>
        private string GetBlockTooltip()
        {
            string tooltip = $"{L["Enrichment.DateCreated"]} {Block?.DateCreated}";
            if (Block?.DateModified != null)
            {
                tooltip += $"{Environment.NewLine}{L["Enrichment.DateModified"]} {Block?.DateModified}";
            }
            return tooltip;
        }

        /// <summary>
        /// A block with no LastExecuted value gets only the never-executed text. Otherwise the
        /// tooltip lists the time in the culture's "g" short date/time form, then the status, then
        /// an error line only when LastErrorMessage is non-empty.
        /// </summary>
        private string GetExecutionStatusTooltip()
        {
            if (Block?.LastExecuted == null)
            {
                return L["Enrichment.NeverExecuted"];
            }
            var tooltip = $"{L["Enrichment.LastExecuted"]} {Block.LastExecuted:g}";
            tooltip += $"{Environment.NewLine}{L["Enrichment.Status"]} {Block.LastExecutionStatus}";
            if (!string.IsNullOrEmpty(Block.LastErrorMessage))
            {
                tooltip += $"{Environment.NewLine}{L["Enrichment.Error"]} {Block.LastErrorMessage}";
            }
            return tooltip;
        }

        /// <summary>
        /// Example: IsWarning true with hasHover gives "tw-text-yellow-400
        /// hover:tw-text-yellow-600", while IsWarning false without hover gives "tw-text-danger". A
        /// missing PanelComponent counts as not a warning.
        /// </summary>
        public string ErrorLevelCss(bool hasHover = true)
        {
            string css;

            if (PanelComponent?.IsWarning ?? false)
            {
                css = "tw-text-yellow-400";
            }
            else
            {
                css = "tw-text-danger";
            }

            if (hasHover)
            {
                if (PanelComponent?.IsWarning ?? false)
                {
                    css += " hover:tw-text-yellow-600";
                }
                else
                {
                    css += " hover:tw-text-red-700";
                }
            }

            return css;
        }

        /// <summary>
        /// True for Python operators and also for AI case-prediction operators, so both show the
        /// Download package item.
        /// </summary>
        private bool IsPythonBlock()
        {
            return Block?.Operator is OperatorPython ||
                   (object)Block?.Operator is OperatorAICasePrediction;
        }

        /// <summary>
        /// The parent callback is awaited before the menu flag is cleared, so an exception from the
        /// callback leaves MenuDropdownVisible unchanged.
        /// </summary>
        private async Task HandleCommand(EOperatorBlockCommand blockCommand)
        {
            await OnBlockHeaderCommand.InvokeAsync(blockCommand);
            MenuDropdownVisible = false;
        }

        /// <summary>
        /// The temp directory is created before the try block, so a failure there is not caught
        /// here. Each upload gets its own zip file named with a new GUID. The checks run in order:
        /// size, then name, then extension. The first failing check shows a warning and stops.
        /// </summary>
        private async Task HandleUploadPackage(InputFileChangeEventArgs e)
        {
            string tempDirectory = TenantStorageDirectory.GetProjectTempDirectory(ApplicationState.GetCurrentTenantName(), ApplicationState.GetCurrentProjectId());
            Directory.CreateDirectory(tempDirectory);

            string tempFileName = $"package_{Guid.NewGuid()}.zip";
            string tempFilePath = Path.Combine(tempDirectory, tempFileName);
            try
            {
                if (e.File != null)
                {
                    var file = e.File;

                    // Checks the size the browser reports before any bytes are read; the same
                    // limit is enforced again by OpenReadStream while copying.
                    if (file.Size > PackageMaxFileSize)
                    {
                        MessageService.ShowWarning(L["Enrichment.FileSizeExceeded", PackageMaxFileSize / 1024L / 1024L]);
                        return;
                    }

                    if (string.IsNullOrEmpty(file.Name))
                    {
                        MessageService.ShowWarning(L["Enrichment.UnsupportedFilename"]);
                        return;
                    }
                    // An ordinal comparison on the extension, so "data.zip" passes while
                    // "data.ZIP" and "data" are rejected.
                    if (Path.GetExtension(file.Name) != ".zip")
                    {
                        MessageService.ShowWarning(L["Enrichment.OnlyZipAllowed"]);
                        return;
                    }

                    // OpenReadStream throws if the stream exceeds PackageMaxFileSize; that
                    // exception lands in the catch below and shows the upload error.
                    await using var fileStream = file.OpenReadStream(PackageMaxFileSize);
                    await using var fs = new FileStream(tempFilePath, FileMode.Create);
                    await fileStream.CopyToAsync(fs);

                    // Only the notebook component can take the package. Without one the copied
                    // file stays in the temp folder and only a warning is shown.
                    if (PanelComponent.DatasetNotebookComponent != null)
                    {
                        // Passes the block and the temp file path together as one tuple; what
                        // happens to the file afterwards is up to the notebook's OnPackageUpload
                        // handler.
                        await PanelComponent.DatasetNotebookComponent.OnPackageUpload.InvokeAsync((Block, tempFilePath));
                        MessageService.ShowSuccess(L["Enrichment.PackageUploadSuccess"]);
                    }
                    else
                    {
                        MessageService.ShowWarning(L["Enrichment.PackageUploadFailed"]);
                    }

                    // Waits 250 ms and then closes the dropdown through the captured reference,
                    // but only on the path that reached the copy step.
                    if (ValdetorDropdownRef != null)
                    {
                        await Task.Delay(250);
                        await ValdetorDropdownRef.CloseMenu();
                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure from the stream open, copy or notebook callback is reported through
                // MessageService instead of propagating to the renderer.
                MessageService.ShowError(L["Enrichment.UnableToUpload"], ex);
            }
        }

        /// <summary>
        /// Releases the session-bus subscription keyed by SubscriptionId.
        /// </summary>
        public void Dispose()
        {
            SessionBus?.Unsubscribe(SubscriptionId);
        }

        #region Rendering

        /// <summary>
        /// These SVG strings are inserted as raw markup through AddMarkupContent, so they must stay
        /// well-formed HTML.
        /// </summary>
        private const string MenuToggleSvg = """<svg class="tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-h-full tw-w-5" fill="currentColor" clip-rule="evenodd" fill-rule="evenodd" stroke-linejoin="round" stroke-miterlimit="2" viewBox="0 0 24 24" xmlns="http://www.w3.org/2000/svg"><path d="m12 16.495c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25z"></path></svg>""";
        private const string EditIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z"></path></svg>""";
        private const string InsertBeforeIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" clip-rule="evenodd" fill-rule="evenodd" stroke-linejoin="round" stroke-miterlimit="2" viewBox="0 0 24 24" xmlns="http://www.w3.org/2000/svg"><path d="m20 20h-15.25c-.414 0-.75.336-.75.75s.336.75.75.75h15.75c.53 0 1-.47 1-1v-15.75c0-.414-.336-.75-.75-.75s-.75.336-.75.75zm-1-17c0-.478-.379-1-1-1h-15c-.62 0-1 .519-1 1v15c0 .621.52 1 1 1h15c.478 0 1-.379 1-1zm-9.25 6.75v-3c0-.414.336-.75.75-.75s.75.336.75.75v3h3c.414 0 .75.336.75.75s-.336.75-.75.75h-3v3c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-3h-3c-.414 0-.75-.336-.75-.75s.336-.75.75-.75z" fill-rule="nonzero"></path></svg>""";
        private const string InsertAfterIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" clip-rule="evenodd" fill-rule="evenodd" stroke-linejoin="round" stroke-miterlimit="2" viewBox="0 0 24 24" xmlns="http://www.w3.org/2000/svg"><path d="m20 20h-15.25c-.414 0-.75.336-.75.75s.336.75.75.75h15.75c.53 0 1-.47 1-1v-15.75c0-.414-.336-.75-.75-.75s-.75.336-.75.75zm-1-17c0-.478-.379-1-1-1h-15c-.62 0-1 .519-1 1v15c0 .621.52 1 1 1h15c.478 0 1-.379 1-1zm-15.5.5h14v14h-14zm6.25 6.25h-3c-.414 0-.75.336-.75.75s.336.75.75.75h3v3c0 .414.336.75.75.75s.75-.336.75-.75v-3h3c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3v-3c0-.414-.336-.75-.75-.75s-.75.336-.75.75z" fill-rule="nonzero"></path></svg>""";
        private const string CopyIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.93l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z"></path></svg>""";
        private const string DownloadIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M12 21l-8-9h6v-12h4v12h6l-8 9zm9-1v2h-18v-2h-2v4h22v-4h-2z"></path></svg>""";
        private const string UploadIconSvg = """<svg xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke-width="1.5" stroke="currentColor" class="tw-w-4 tw-h-4"><path stroke-linecap="round" stroke-linejoin="round" d="M3 16.5v2.25A2.25 2.25 0 0 0 5.25 21h13.5A2.25 2.25 0 0 0 21 18.75V16.5m-13.5-9L12 3m0 0 4.5 4.5M12 3v13.5"></path></svg>""";
        private const string ShowDataIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.74 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z"></path></svg>""";
        private const string EnableIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-1.959 17l-4.5-4.319 1.395-1.435 3.08 2.937 7.021-7.183 1.422 1.409-8.418 8.591z"></path></svg>""";
        private const string DisableIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24"><path d="M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm6 16.538l-4.592-4.548 4.546-4.587-1.416-1.403-4.545 4.589-4.588-4.543-1.405 1.405 4.593 4.552-4.547 4.592 1.405 1.405 4.555-4.596 4.591 4.55 1.403-1.416z"></path></svg>""";
        private const string DeleteIconSvg = """<svg class="tw-w-4 tw-h-4" fill="currentColor" clip-rule="evenodd" fill-rule="evenodd" stroke-linejoin="round" stroke-miterlimit="2" viewBox="0 0 24 24" xmlns="http://www.w3.org/2000/svg"><path d="m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z" fill-rule="nonzero"></path></svg>""";
        /// <summary>
        /// Shared by every regular menu item; RenderMenuItem appends its extraCss to it, so that
        /// argument needs a leading space.
        /// </summary>
        private const string MenuItemCss = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";
        private const string MenuItemTextCss = "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold";

        /// <summary>
        /// Sequence numbers are fixed literals so Blazor's diff can match frames between renders.
        /// Frames in mutually exclusive branches, such as the status switch, reuse the same numbers
        /// because only one branch runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Block == null)
            {
                return;
            }

            // One text size drives the icon, the title and the status icon, so mini mode shrinks
            // them together.
            string textSize = MiniMode ? "tw-text-xs" : "tw-text-sm";

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", MiniMode ? "tw-flex tw-flex-col tw-border-b  tw-p-2 tw-w-full" : "tw-flex tw-flex-col  tw-border-b  tw-p-2 tw-w-full");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", MiniMode ? "tw-flex tw-space-x-2 tw-items-center tw-w-full" : "tw-flex tw-items-center  tw-space-x-3 tw-w-full");

            if (!ReadOnlyMode)
            {
                // The drag handle is rendered only when editing is allowed, and RenderDragHandle
                // further gates it on authorization.
                builder.AddContent(4, RenderDragHandle(MiniMode ? "tw-w-5 tw-h-5" : "tw-w-6 tw-h-6"));
            }

            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "class", "fas " + BlockHeaderIcon + " " + textSize);
            builder.CloseElement();

            builder.OpenElement(7, "div");
            // A disabled block gets struck-through, dimmed title text plus a localized
            // "(disabled)" suffix after the title.
            builder.AddAttribute(8, "class", $"tw-font-Poppins tw-font-medium {textSize} tw-overflow-hidden tw-grow " + (IsBlockDisabled ? "tw-line-through tw-text-opacity-60" : ""));
            builder.AddAttribute(9, "title", GetBlockTooltip());
            builder.AddContent(10, Block.Title);
            builder.AddContent(11, " ");
            builder.AddContent(12, IsBlockDisabled ? $"({L["Enrichment.Disabled"]})" : "");
            builder.CloseElement();

            builder.OpenElement(13, "i");
            // Matched against exact strings. Any other value, including null, falls to the grey
            // circle with the never-executed tooltip.
            switch (Block.LastExecutionStatus)
            {
                case "Success":
                    builder.AddAttribute(14, "class", $"fas fa-check-circle {textSize} tw-text-green-500");
                    builder.AddAttribute(15, "title", GetExecutionStatusTooltip());
                    break;
                case "Warning":
                    builder.AddAttribute(14, "class", $"fas fa-exclamation-triangle {textSize} tw-text-yellow-500");
                    builder.AddAttribute(15, "title", GetExecutionStatusTooltip());
                    break;
                case "Error":
                    builder.AddAttribute(14, "class", $"fas fa-times-circle {textSize} tw-text-red-500");
                    builder.AddAttribute(15, "title", GetExecutionStatusTooltip());
                    break;
                default:
                    builder.AddAttribute(14, "class", $"fas fa-circle {textSize} tw-text-gray-400");
                    builder.AddAttribute(15, "title", L["Enrichment.NeverExecuted"].Value);
                    break;
            }
            builder.CloseElement();

            // Shown only outside mini mode and only while the panel reports an error.
            if (!MiniMode && PanelComponent != null && PanelComponent.HasError)
            {
                builder.OpenComponent<AuthorizeView>(16);
                builder.AddComponentParameter(17, "Policy", "ValdetorAdminPolicy");
                // Users who pass ValdetorAdminPolicy see the panel's raw error message, while
                // everyone else sees a generic localized notice.
                builder.AddAttribute(18, "Authorized", (RenderFragment<AuthenticationState>)(context => RenderErrorIcon("Error: " + PanelComponent.ErrorMessage)));
                builder.AddAttribute(19, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => RenderErrorIcon(L["Enrichment.ErrorOccurred"].Value)));
                builder.CloseComponent();
            }

            // The menu button renders the toggle SVG and opens the items built by RenderMenuItems.
            builder.OpenComponent<ValdetorDropdown>(20);
            builder.AddComponentParameter(21, "AutoElevate", (bool?)true);
            builder.AddAttribute(22, "DropdownToggleTemplate", (RenderFragment)(toggle => toggle.AddMarkupContent(0, MenuToggleSvg)));
            builder.AddAttribute(23, "ChildContent", new RenderFragment(RenderMenuItems));
            // Stores the dropdown instance so HandleUploadPackage can close the menu once an
            // upload finishes.
            builder.AddComponentReferenceCapture(24, reference => ValdetorDropdownRef = (ValdetorDropdown)reference);
            builder.CloseComponent();

            builder.CloseElement();

            // The two branches differ in the parameter names they pass: mini mode sends MiniMode
            // and OperatorBlockType, and full mode sends BlockType. Each branch uses its own
            // sequence numbers.
            builder.OpenElement(25, "div");
            if (MiniMode)
            {
                builder.AddAttribute(26, "class", "tw-w-full");
                builder.OpenComponent<valdetor.BlockViews.BlockParameters>(27);
                builder.AddComponentParameter(28, "MiniMode", MiniMode);
                builder.AddComponentParameter(29, "DisplayBlockParameters", BlockParameters);
                builder.AddComponentParameter(30, "OperatorBlockType", (EBlockType?)BlockType);
                builder.CloseComponent();
            }
            else
            {
                builder.AddAttribute(31, "class", "tw-w-full tw-pt-3 tw-px-8");
                builder.OpenComponent<valdetor.BlockViews.BlockParameters>(32);
                builder.AddComponentParameter(33, "DisplayBlockParameters", BlockParameters);
                builder.AddComponentParameter(34, "BlockType", (EBlockType?)BlockType);
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Returns a fragment rather than rendering directly, so the same handle can be placed at
        /// any size. The handle appears only for users who pass AnalysisManagePolicy.
        /// </summary>
        private RenderFragment RenderDragHandle(string iconSize) => builder =>
        {
            builder.OpenComponent<AuthorizeView>(0);
            builder.AddComponentParameter(1, "Policy", "AnalysisManagePolicy");
            builder.AddAttribute(2, "Authorized", (RenderFragment<AuthenticationState>)(context => handle =>
            {
                handle.OpenElement(3, "div");
                handle.AddAttribute(4, "class", "tw-cursor-move block-drag-handle");
                handle.AddAttribute(5, "draggable", "true");
                // Starting a drag on the handle only raises OnReOrderStart; the drop and
                // reordering are left to the parent.
                handle.AddAttribute(6, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnReOrderStart.InvokeAsync(EventCallback.Empty)));
                handle.AddMarkupContent(7, $"""<svg class="fill-current tw-text-bodytext tw-text-opacity-50 hover:tw-text-opacity-100 {iconSize}" xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24" fill="currentColor"><path d="M0 0h24v24H0V0z" fill="none"></path><path d="M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z"></path></svg>""");
                handle.CloseElement();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The warning or danger colour comes from ErrorLevelCss with hover classes, so the icon
        /// follows the panel's IsWarning state.
        /// </summary>
        private RenderFragment RenderErrorIcon(string title) => builder =>
        {
            builder.OpenElement(0, "i");
            builder.AddAttribute(1, "class", "fas fa-exclamation-triangle tw-text-sm  " + ErrorLevelCss(true) + " tw-cursor-help");
            builder.AddAttribute(2, "title", title);
            builder.CloseElement();
        };

        /// <summary>
        /// Edit, Show data and Delete are always listed. Insert, copy, package and enable/disable
        /// items depend on ReadOnlyMode and the package flags.
        /// </summary>
        private void RenderMenuItems(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ValdetorDropdownItemsContainer>(0);
            builder.AddComponentParameter(1, "class", "tw-absolute tw-bg-background tw-right-0 tw-mt-0 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-50 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(items =>
            {
                items.AddContent(3, RenderMenuItem(EOperatorBlockCommand.Edit, EditIconSvg, "Action.Edit"));
                if (!ReadOnlyMode)
                {
                    items.AddContent(4, RenderMenuItem(EOperatorBlockCommand.InsertBlockBefore, InsertBeforeIconSvg, "Enrichment.InsertBlockBefore"));
                    items.AddContent(5, RenderMenuItem(EOperatorBlockCommand.InsertBlockAfter, InsertAfterIconSvg, "Enrichment.InsertBlockAfter"));
                    items.AddContent(6, RenderMenuItem(EOperatorBlockCommand.Copy, CopyIconSvg, "Action.Copy"));
                    if (ShowDownloadPackage)
                    {
                        items.AddContent(7, RenderMenuItem(EOperatorBlockCommand.DownloadPackage, DownloadIconSvg, "Enrichment.DownloadPackage"));
                    }
                    if (ShowUploadPackage)
                    {
                        // The upload entry is a file-picker label, not a command item, because it
                        // needs an InputFile instead of a click handler.
                        items.AddContent(8, new RenderFragment(RenderUploadPackageItem));
                    }
                }
                items.AddContent(9, RenderMenuItem(EOperatorBlockCommand.ShowData, ShowDataIconSvg, "Enrichment.ShowData"));
                if (!ReadOnlyMode)
                {
                    // The icon and label flip with the current state, but both states send the
                    // same ToggleDisabled command.
                    items.AddContent(10, RenderMenuItem(EOperatorBlockCommand.ToggleDisabled,
                        IsBlockDisabled ? EnableIconSvg : DisableIconSvg,
                        IsBlockDisabled ? "Enrichment.EnableBlock" : "Enrichment.DisableBlock"));
                }
                // Delete is always last and gets a top border that separates it from the other
                // items.
                items.AddContent(11, RenderMenuItem(EOperatorBlockCommand.Remove, DeleteIconSvg, "Action.Delete", " tw-border-t-2"));
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each call captures its own command in the click lambda, so every item raises the command
        /// it was built with.
        /// </summary>
        private RenderFragment RenderMenuItem(EOperatorBlockCommand command, string iconSvg, string textKey, string extraCss = "") => builder =>
        {
            builder.OpenComponent<ValdetorDropdownItem>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(item =>
            {
                item.OpenElement(2, "div");
                item.AddAttribute(3, "class", MenuItemCss + extraCss);
                // Clicking goes through HandleCommand, which awaits the parent callback and then
                // clears MenuDropdownVisible.
                item.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleCommand(command)));
                item.AddMarkupContent(5, iconSvg);
                item.OpenElement(6, "div");
                item.AddAttribute(7, "class", MenuItemTextCss);
                item.AddContent(8, L[textKey].Value);
                item.CloseElement();
                item.CloseElement();
            }));
            builder.CloseComponent();
        };

        /// <summary>
        /// The visible label forwards clicks to the hidden InputFile, which opens the browser's
        /// file picker; the chosen file arrives in HandleUploadPackage.
        /// </summary>
        private void RenderUploadPackageItem(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-overflow-hidden");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 tw-group hover:tw-text-headertext-hover");
            // Must match the InputFile id below, or clicking the label will not open the picker.
            builder.AddAttribute(4, "for", "uploadPackage");
            builder.AddMarkupContent(5, UploadIconSvg);
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", MenuItemTextCss);
            builder.AddContent(8, L["Enrichment.UploadPackage"].Value);
            builder.CloseElement();
            builder.OpenComponent<InputFile>(9);
            builder.AddComponentParameter(10, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleUploadPackage));
            builder.AddComponentParameter(11, "id", "uploadPackage");
            builder.AddComponentParameter(12, "class", "tw-sr-only");
            // The accept filter only narrows what the picker offers; HandleUploadPackage still
            // checks the extension and size itself.
            builder.AddComponentParameter(13, "accept", ".zip");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }

        #endregion
    }
}
