/*
 * Renders the header bar of one notebook block in Blazor: a drag handle, a collapse caret, a type
 * icon, the title with a tooltip, an error marker, a feedback prompt, a case count for filter
 * blocks, a command dropdown and the block's parameter panel. During initialization, a
 * view-factory mapper chosen by the block's operator type name supplies the block type, the
 * starting collapse state (from a new view instance) and the parameter dictionary (from a new
 * editor instance). The component subscribes to the block's ExecutedEvent so parameters refresh
 * after each run, and Dispose detaches that handler again. Most menu commands pass through
 * HandleCommand up to the parent via OnBlockHeaderCommand, but Information opens a local dialog
 * and Rename is refused for a block titled "Dashboard Filters". The render tree is built by hand,
 * with literal sequence numbers.
 */
using valdetor.BlockViews;
using valdetor.ComponentBus;
using valdetor.Engine.Blocks;
using valdetor.Shared.Enums;
using valdetor.Shared.Exceptions;
using valdetor.Shared.Services;
using valdetor.Studio.ExportData;
using valdetor.Studio.Shared.Components.ChatBot;
using valdetor.Studio.Shared.Components.Dropdown;
using valdetor.Studio.TenantCache;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using valdetor.Studio.Shared.Resources;
using System.Reflection;
using valdetor.Studio.Shared.Components.Notebook;

namespace valdetor.Studio.Shared.Pages.Notebook.Components
{
    public class BlockPanelHeader : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shared classes for every dropdown row built by MenuItem; the Border variant adds a top
        /// border so a row visually starts a new group in the menu.
        /// </summary>
        private const string MenuItemCss = "tw-flex tw-items-center tw-justify-between tw-px-4 tw-py-2 hover:tw-text-headertext-hover tw-group";
        private const string MenuItemBorderCss = MenuItemCss + " tw-border-t-2";
        private const string MenuLabelCss = "tw-flex-1 tw-px-3 tw-text-xs tw-font-bold";

        /// <summary>
        /// Raw SVG markup that is inserted with AddMarkupContent, so it is emitted as HTML and not
        /// escaped as text; each icon is a 24x24 viewBox coloured by currentColor.
        /// </summary>
        private const string DragHandleSvg = "<svg class=\"fill-current tw-text-headertext-hover tw-text-opacity-50 hover:tw-text-opacity-100 tw-w-6 tw-h-6\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"currentColor\"><path d=\"M0 0h24v24H0V0z\" fill=\"none\"></path>\r\n                                    <path d=\"M11 18c0 1.1-.9 2-2 2s-2-.9-2-2 .9-2 2-2 2 .9 2 2zm-2-8c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0-6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm6 4c1.1 0 2-.9 2-2s-.9-2-2-2-2 .9-2 2 .9 2 2 2zm0 2c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2zm0 6c-1.1 0-2 .9-2 2s.9 2 2 2 2-.9 2-2-.9-2-2-2z\"></path></svg>";
        private const string MenuToggleSvg = "<svg class=\"tw-cursor-pointer tw-text-headertext hover:tw-text-headertext-hover tw-h-full tw-w-5\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m12 16.495c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25zm0-6.75c1.242 0 2.25 1.008 2.25 2.25s-1.008 2.25-2.25 2.25-2.25-1.008-2.25-2.25 1.008-2.25 2.25-2.25z\"></path></svg>";
        private const string EditSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M1.438 16.872l-1.438 7.128 7.127-1.438 12.642-12.64-5.69-5.69-12.641 12.64zm2.271 2.253l-.85-.849 11.141-11.125.849.849-11.14 11.125zm20.291-13.436l-2.817 2.819-5.69-5.691 2.816-2.817 5.691 5.689z\"></path></svg>";
        private const string InsertBeforeSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m20 20h-15.25c-.414 0-.75.336-.75.75s.336.75.75.75h15.75c.53 0 1-.47 1-1v-15.75c0-.414-.336-.75-.75-.75s-.75.336-.75.75zm-1-17c0-.478-.379-1-1-1h-15c-.62 0-1 .519-1 1v15c0 .621.52 1 1 1h15c.478 0 1-.379 1-1zm-9.25 6.75v-3c0-.414.336-.75.75-.75s.75.336.75.75v3h3c.414 0 .75.336.75.75s-.336.75-.75.75h-3v3c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-3h-3c-.414 0-.75-.336-.75-.75s.336-.75.75-.75z\" fill-rule=\"nonzero\"></path></svg>";
        private const string InsertAfterSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m20 20h-15.25c-.414 0-.75.336-.75.75s.336.75.75.75h15.75c.53 0 1-.47 1-1v-15.75c0-.414-.336-.75-.75-.75s-.75.336-.75.75zm-1-17c0-.478-.379-1-1-1h-15c-.62 0-1 .519-1 1v15c0 .621.52 1 1 1h15c.478 0 1-.379 1-1zm-15.5.5h14v14h-14zm6.25 6.25h-3c-.414 0-.75.336-.75.75s.336.75.75.75h3v3c0 .414.336.75.75.75s.75-.336.75-.75v-3h3c.414 0 .75-.336.75-.75s-.336-.75-.75-.75h-3v-3c0-.414-.336-.75-.75-.75s-.75.336-.75.75z\" fill-rule=\"nonzero\"></path></svg>";
        private const string CopySvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M10 19h10v1h-10v-1zm14-13v18h-18v-6h-6v-18h18v6h6zm-18 0h10v-4h-14v14h4v-10zm16 2h-1.93c-.669 0-1.293.334-1.664.891l-1.406 2.109h-3.930l-1.406-2.109c-.371-.557-.995-.891-1.664-.891h-2v14h14v-14zm-12 6h10v-1h-10v1zm0 3h10v-1h-10v1z\"></path></svg>";
        private const string ShowDataSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M20 0v2h-18v18h-2v-20h20zm3.889 22.333l-4.76-4.761c.51-.809.809-1.764.809-2.791 0-2.9-2.35-5.25-5.25-5.25s-5.25 2.35-5.25 5.25 2.35 5.25 5.25 5.25c1.027 0 1.982-.299 2.791-.809l4.761 4.76 1.649-1.649zm-13.201-7.552c0-2.205 1.795-4 4-4s4 1.795 4 4-1.795 4-4 4-4-1.795-4-4zm6.740 7.219h-11.428v-16h16v11.615l2 2v-15.615h-20v20h15.428l-2-2z\"></path></svg>";
        private const string ExportSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M15 10h4l-7 8-7-8h4v-10h6v10zm6 9v5h-18v-5h18zm-6 2h-1v1h1v-1zm2 0h-1v1h1v-1zm2 0h-1v1h1v-1z\"></path></svg>";
        private const string AddValueSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m11.6 11c0-.552-.448-1-1-1-1.655 0-4.945 0-6.6 0-.552 0-1 .448-1 1v9c0 .552.448 1 1 1h6.6c.552 0 1-.448 1-1 0-2.092 0-6.908 0-9zm9.4 6c0-.552-.448-1-1-1h-6c-.538 0-1 .477-1 1v3c0 .552.448 1 1 1h6c.552 0 1-.448 1-1zm0-13c0-.552-.448-1-1-1-1.537 0-4.463 0-6 0-.552 0-1 .448-1 1v9.6c0 .552.448 1 1 1h6c.552 0 1-.448 1-1 0-2.194 0-7.406 0-9.6zm-9.4 0c0-.552-.448-1-1-1-1.655 0-4.945 0-6.6 0-.552 0-1 .448-1 1v3.6c0 .552.448 1 1 1h6.6c.552 0 1-.448 1-1 0-1.017 0-2.583 0-3.6z\" fill-rule=\"nonzero\"></path></svg>";
        private const string ShareSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M5 7c2.761 0 5 2.239 5 5s-2.239 5-5 5-5-2.239-5-5 2.239-5 5-5zm11.122 12.065c-.073.301-.122.611-.122.935 0 2.209 1.791 4 4 4s4-1.791 4-4-1.791-4-4-4c-1.165 0-2.204.506-2.935 1.301l-5.488-2.927c-.23.636-.549 1.229-.943 1.764l5.488 2.927zm7.878-15.065c0-2.209-1.791-4-4-4s-4 1.791-4 4c0 .324.049.634.122.935l-5.488 2.927c.395.535.713 1.127.943 1.764l5.488-2.927c.731.795 1.77 1.301 2.935 1.301 2.209 0 4-1.791 4-4z\"></path></svg>";
        private const string InformationSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\"><path d=\"M12 2c5.514 0 10 4.486 10 10s-4.486 10-10 10-10-4.486-10-10 4.486-10 10-10zm0-2c-6.627 0-12 5.373-12 12s5.373 12 12 12 12-5.373 12-12-5.373-12-12-12zm-.001 5.75c.69 0 1.251.56 1.251 1.25s-.561 1.25-1.251 1.25-1.249-.56-1.249-1.25.559-1.25 1.249-1.25zm2.001 12.25h-4v-1c.484-.179 1-.201 1-.735v-4.467c0-.534-.516-.618-1-.797v-1h3v6.265c0 .535.517.558 1 .735v.999z\"></path></svg>";
        private const string DeleteSvg = "<svg class=\"tw-w-4 tw-h-4\" fill=\"currentColor\" clip-rule=\"evenodd\" fill-rule=\"evenodd\" stroke-linejoin=\"round\" stroke-miterlimit=\"2\" viewBox=\"0 0 24 24\" xmlns=\"http://www.w3.org/2000/svg\"><path d=\"m20.015 6.506h-16v14.423c0 .591.448 1.071 1 1.071h14c.552 0 1-.48 1-1.071 0-3.905 0-14.423 0-14.423zm-5.75 2.494c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-4.5 0c.414 0 .75.336.75.75v8.5c0 .414-.336.75-.75.75s-.75-.336-.75-.75v-8.5c0-.414.336-.75.75-.75zm-.75-5v-1c0-.535.474-1 1-1h4c.526 0 1 .465 1 1v1h5.254c.412 0 .746.335.746.747s-.334.747-.746.747h-16.507c-.413 0-.747-.335-.747-.747s.334-.747.747-.747zm4.5 0v-.5h-3v.5z\" fill-rule=\"nonzero\"></path></svg>";

        /// <summary>
        /// Cascaded from the enclosing panel and possibly null, which is why every read uses
        /// null-conditional access; it supplies HasError, IsWarning and ErrorMessage for the error
        /// marker and the information dialog.
        /// </summary>
        [CascadingParameter]
        public BlockPanelContainer? PanelComponent { get; set; }
        [Inject]
        public required ExportDataJsInterop ExportDataService { get; set; }
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required ISessionBus SessionBus { get; set; }

        [Inject]
        public required ILogger<BlockPanelHeader> Log { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Inject]
        public required ValdetorViewFactory ValdetorViewFactory { get; set; }

        /// <summary>
        /// When null, the header renders nothing and initialization only sets the unknown type and
        /// question icon.
        /// </summary>
        [Parameter]
        public BaseBlock? Block { get; set; }

        /// <summary>
        /// Receives every menu command except Information and a refused Rename, and also
        /// CollapseOrExpandContent each time the caret toggles.
        /// </summary>
        [Parameter]
        public EventCallback<EBlockCommand> OnBlockHeaderCommand { get; set; }

        /// <summary>
        /// Receives the new collapse value whenever it changes locally or is taken from the block's
        /// view at startup.
        /// </summary>
        [Parameter]
        public EventCallback<bool> OnCollapseCommand { get; set; }
        /// <summary>
        /// Invoked when the drag handle fires dragstart; the handle exists only when neither
        /// ReadOnlyMode nor DisableReorder is set.
        /// </summary>
        [Parameter]
        public EventCallback OnReOrderStart { get; set; }

        /// <summary>
        /// Hides the drag handle and the Edit, Insert, Copy, add-value and Delete menu items.
        /// </summary>
        [Parameter]
        public bool ReadOnlyMode { get; set; } = false;

        [Parameter]
        public bool DisableReorder { get; set; } = false;

        /// <summary>
        /// Hides ShowData, both exports, the add-value items, Share and Delete, leaving the editing
        /// items and Information.
        /// </summary>
        [Parameter]
        public bool EditOnlyMode { get; set; } = false;

        /// <summary>
        /// Passed through to the parameters component, and also forces the parameters area to
        /// render even when the dictionary is empty.
        /// </summary>
        [Parameter]
        public bool HideParameters { get; set; } = false;

        [Parameter]
        public bool HideCopyButton { get; set; } = false;

        [Parameter]
        public bool HideShareButton { get; set; } = false;

        /// <summary>
        /// When true, the add-value menu items are not offered.
        /// </summary>
        [Parameter]
        public bool IsBaseKnowledge { get; set; } = false;

        /// <summary>
        /// Not a component parameter: SetBlockParameters fills it from the block's editor. It stays
        /// null until an editor produces values and becomes a single "Error" entry if the editor
        /// throws.
        /// </summary>
        public Dictionary<string, object>? BlockParameters { get; set; }

        /// <summary>
        /// When true, SetCollapseContent keeps the panel expanded and neither creates the view nor
        /// notifies OnCollapseCommand at startup.
        /// </summary>
        [Parameter]
        public bool KeepPanelOpen { get; set; } = false;

        /// <summary>
        /// Drives the caret direction, the header's bottom border and whether the parameters area
        /// is rendered at all.
        /// </summary>
        public bool IsCollapse { get; set; } = false;

        /// <summary>
        /// Passed to SessionBus.Unsubscribe in Dispose.
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// A Font Awesome icon class appended after "fas" when the type icon renders.
        /// </summary>
        public string? BlockHeaderIcon { get; set; }

        /// <summary>
        /// Taken from the mapper for the block's operator type and forwarded to the information
        /// dialog and the parameters component.
        /// </summary>
        public EBlockType BlockType { get; set; }

        /// <summary>
        /// Reset to false after HandleCommand handles any command except a refused Rename.
        /// </summary>
        public bool MenuDropdownVisible { get; set; }

        /// <summary>
        /// While true, BlockInformationDialog is rendered ahead of the header; the dialog's OnClose
        /// sets it back to false.
        /// </summary>
        public bool ShowInformationDialog { get; set; }

        /// <summary>
        /// Order matters: the collapse state is settled first (SetCollapseContent handles a null
        /// block itself), then a null block short-circuits, and only a real block gets parameters,
        /// the execution subscription and an icon.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await SetCollapseContent();

            if (Block == null)
            {
                BlockType = EBlockType.UnknownBlockType;
                BlockHeaderIcon = "fa-question";
                return;
            }

            await SetBlockParameters(Block);

            // Parameters are refreshed after each execution. Dispose detaches this handler.
            Block.ExecutedEvent += Block_ExecutedEvent;
            // The switch below maps the type to an icon; a type not listed leaves BlockHeaderIcon
            // unchanged.
            var mapper = ValdetorViewFactory.GetMapper(Block.GetOperatorTypeName());
            BlockType = mapper.BlockType;

            switch (BlockType)
            {
                case EBlockType.FilterBlockType:
                    BlockHeaderIcon = "fa-filter";
                    break;

                case EBlockType.CalculatorBlockType:
                    BlockHeaderIcon = "fa-calculator";
                    break;

                case EBlockType.Enrichment:
                    BlockHeaderIcon = "fa-lightbulb";
                    break;

                case EBlockType.Visualizer:
                    BlockHeaderIcon = "fa-chart-line";
                    break;

                case EBlockType.TableOperator:
                    BlockHeaderIcon = "fa-list-alt";
                    break;

                case EBlockType.Action:
                    BlockHeaderIcon = "fa-exclamation";
                    break;

                case EBlockType.UnknownBlockType:
                    BlockHeaderIcon = "fa-question";
                    break;
            }
        }

        /// <summary>
        /// Runs on each ExecutedEvent the block raises and recomputes the parameter dictionary,
        /// which also triggers a re-render through SetBlockParameters.
        /// </summary>
        private async void Block_ExecutedEvent(BaseBlock executedBlock)
        {
            await SetBlockParameters(executedBlock);
        }

        /// <summary>
        /// Builds a fresh editor from the mapper's EditorType on every call and asks it for the
        /// block's parameters. If no editor type is mapped, BlockParameters keeps whatever it held
        /// before. The final re-render goes through InvokeAsync so it is dispatched on the renderer
        /// even when the call comes from the block's execution event.
        /// </summary>
        private async Task SetBlockParameters(BaseBlock block)
        {
            var mapper = ValdetorViewFactory.GetMapper(Block.GetOperatorTypeName());
            if (mapper.EditorType != null)
            {
                // Activator.CreateInstance needs a public parameterless constructor, and the cast
                // sits outside the try, so only failures inside GetParameters are caught here.
                var editor = (ValdetorEditorBase)Activator.CreateInstance(mapper.EditorType);

                if (editor != null)
                {
                    try
                    {
                        BlockParameters = editor.GetParameters(block);
                    }
                    catch (Exception e)
                    {
                        // The placeholder entry gives the dictionary a count of one, so the
                        // parameters area still renders after a failure rather than disappearing.
                        Log.LogError(e, "SetBlockParamters Error");
                        BlockParameters = new Dictionary<string, object>()
                        {
                            {"Error", ""}
                        };
                    }
                }
            }
            // Awaiting a one-millisecond delay makes the method always yield before the re-render
            // is requested.
            await Task.Delay(1);
            await InvokeAsync(() => { StateHasChanged(); });
        }

        /// <summary>
        /// Decides the starting collapse state. KeepPanelOpen wins outright; otherwise a new
        /// instance of the mapped view type reports IsCollapsed, and the parent is told through
        /// OnCollapseCommand. With no block, the method returns without requesting a render.
        /// </summary>
        private async Task SetCollapseContent()
        {
            if (KeepPanelOpen)
            {
                IsCollapse = false;
                return;
            }

            if (Block == null)
            {
                return;
            }

            var mapper = ValdetorViewFactory.GetMapper(Block.GetOperatorTypeName());
            // Unlike the other lookups, this one tolerates a null mapper and skips the view when
            // no ViewType is mapped, leaving IsCollapse at its current value.
            if (mapper?.ViewType != null)
            {
                var view = (ValdetorViewBase)Activator.CreateInstance(mapper.ViewType);
                if (view != null)
                {
                    try
                    {
                        // Set collapsed state to locally controlled variable
                        IsCollapse = view.IsCollapsed;

                        await OnCollapseCommand.InvokeAsync(IsCollapse);
                    }
                    catch (Exception e)
                    {
                        // An exception from IsCollapsed or from the parent's callback is only
                        // logged; IsCollapse keeps whatever was assigned before the failure.
                        Log.LogError(e, "SetCollapseContent Error");
                    }
                }
            }

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Flips the state and tells the parent twice without awaiting either task: first the new
        /// value, then CollapseOrExpandContent. For example, false becomes true, OnCollapseCommand
        /// receives true, and then the command follows.
        /// </summary>
        public void CollapseContent()
        {
            // Local collapse state tracking
            IsCollapse = !IsCollapse;

            OnCollapseCommand.InvokeAsync(IsCollapse);

            OnBlockHeaderCommand.InvokeAsync(EBlockCommand.CollapseOrExpandContent);
        }

        /// <summary>
        /// Accept true or false to have the panel start open or collapsed
        /// </summary>
        /// <param name="collapsed"></param>
        public void CollapseContent(bool collapsed)
        {
            // Local collapse state tracking
            IsCollapse = collapsed;

            // Both callbacks fire even when the value did not change, so the parent is always
            // notified.
            OnCollapseCommand.InvokeAsync(IsCollapse);

            OnBlockHeaderCommand.InvokeAsync(EBlockCommand.CollapseOrExpandContent);
        }

        /// <summary>
        /// Decides whether the AddSingleValue item is offered, and whether the table item needs its
        /// own group border.
        /// </summary>
        private bool CheckCalculatorOutputIsSingle(BaseBlock block)
        {
            return BlockHelper.IsSingleValueOutput(block);
        }

        /// <summary>
        /// Builds a multi-line tooltip: the created date always, then the creator, modified date
        /// and modifier each on a new line only when present. The first line has no colon after its
        /// label while the others do, for example "Created 01/02 10:00" followed by "Modified by:
        /// Ann".
        /// </summary>
        private string GetBlockTooltip()
        {
            if (Block == null)
            {
                return string.Empty;
            }
            
            var tooltip = $"{L["Notebook.BlockPanel.DateCreated"]} {Block.DateCreated}";
            
            if (!string.IsNullOrEmpty(Block.CreatedByUserDisplayName))
            {
                tooltip += $"{Environment.NewLine}{L["Notebook.BlockPanel.CreatedBy"]}: {Block.CreatedByUserDisplayName}";
            }
            
            if (Block.DateModified != null)
            {
                tooltip += $"{Environment.NewLine}{L["Notebook.BlockPanel.DateModified"]}: {Block.DateModified}";
            }
            
            if (!string.IsNullOrEmpty(Block.ModifiedByUserDisplayName))
            {
                tooltip += $"{Environment.NewLine}{L["Notebook.BlockPanel.ModifiedBy"]}: {Block.ModifiedByUserDisplayName}";
            }

            return tooltip;
        }


        /// <summary>
        /// Returns the warning label only when the panel reports IsWarning; a missing panel or a
        /// non-warning state both give the error label.
        /// </summary>
        public string ErrorLevelLabel()
        {
            if (PanelComponent?.IsWarning ?? false)
            {
                return L["Notebook.BlockPanel.Warning"];
            }

            return L["Notebook.BlockPanel.Error"];
        }

        private bool CheckCalculatorOutputIsDatatable(BaseBlock block)
        {
            return BlockHelper.IsDatatableValueOutput(block);
        }

        /// <summary>
        /// Return the CSS to color the error icon
        /// </summary>
        /// <param name="hasHover">True if the icon should change on hover</param>
        public string ErrorLevelCss(bool hasHover = true)
        {
            var css = "";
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
        /// Single entry point for menu clicks. Rename is refused with a message for a block titled
        /// "Dashboard Filters" in any letter case, and that path returns before the dropdown flag
        /// is reset. Information is served locally. Every other command is awaited on the parent
        /// before the dropdown is marked hidden.
        /// </summary>
        private async Task HandleCommand(EBlockCommand blockCommand)
        {
            if (blockCommand == EBlockCommand.Rename)
            {
                if (string.Equals("Dashboard Filters", Block?.Title, StringComparison.OrdinalIgnoreCase))
                {
                    MessageService.ShowError(L["Notebook.BlockPanel.DashboardFiltersError"]);
                    return;
                }
            }

            // Handle Information command locally
            if (blockCommand == EBlockCommand.Information)
            {
                await ShowBlockInformation();
                MenuDropdownVisible = false;
                return;
            }

            await OnBlockHeaderCommand.InvokeAsync(blockCommand);

            MenuDropdownVisible = false;
        }

        /// <summary>
        /// Only sets the dialog flag and re-renders; BuildRenderTree then adds the dialog with the
        /// block's data.
        /// </summary>
        private async Task ShowBlockInformation()
        {
            if (Block == null)
            {
                MessageService.ShowError(L["Notebook.BlockPanel.BlockInfoNotAvailable"]);
                return;
            }

            ShowInformationDialog = true;
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Looks for a TimeSpan under ExecutionTime, then ExecutionDuration, then ElapsedTime,
        /// using reflection on the runtime type. Only the first property that exists is read, so if
        /// ExecutionTime exists but does not hold a TimeSpan, the others are not tried. Zero,
        /// negative or missing times give null, and the dialog receives that null.
        /// </summary>
        private string? GetExecutionTimeDisplay()
        {
            if (Block == null)
            {
                return null;
            }

            // Try to get execution time from various possible properties
            var blockType = Block.GetType();
            var executionTimeProperty = blockType.GetProperty("ExecutionTime");
            var executionDurationProperty = blockType.GetProperty("ExecutionDuration");
            var elapsedTimeProperty = blockType.GetProperty("ElapsedTime");

            TimeSpan? executionTime = null;

            if (executionTimeProperty != null)
            {
                var value = executionTimeProperty.GetValue(Block);
                if (value is TimeSpan timeSpan)
                {
                    executionTime = timeSpan;
                }
            }
            else if (executionDurationProperty != null)
            {
                var value = executionDurationProperty.GetValue(Block);
                if (value is TimeSpan timeSpan)
                {
                    executionTime = timeSpan;
                }
            }
            else if (elapsedTimeProperty != null)
            {
                var value = elapsedTimeProperty.GetValue(Block);
                if (value is TimeSpan timeSpan)
                {
                    executionTime = timeSpan;
                }
            }

            if (executionTime.HasValue && executionTime.Value.TotalMilliseconds > 0)
            {
                // Picks the largest unit below its next threshold: 450 ms gives "450 ms", 12.3 s
                // gives "12.30 seconds", 90 s gives "1.50 minutes" and 2 h gives "2.00 hours".
                if (executionTime.Value.TotalSeconds < 1)
                {
                    return $"{executionTime.Value.TotalMilliseconds:F0} ms";
                }
                else if (executionTime.Value.TotalMinutes < 1)
                {
                    return $"{executionTime.Value.TotalSeconds:F2} seconds";
                }
                else if (executionTime.Value.TotalHours < 1)
                {
                    return $"{executionTime.Value.TotalMinutes:F2} minutes";
                }
                else
                {
                    return $"{executionTime.Value.TotalHours:F2} hours";
                }
            }

            return null;
        }

        /// <summary>
        /// Counts the rows of the block's output case view and formats them with group separators,
        /// so 12345 shows as "12,345" under an English culture. Without rows, the text ends with a
        /// literal "N/A".
        /// </summary>
        private string GetRemainingCaseCount()
        {
            if (Block?.OutputCaseView?.Rows != null)
            {
                return $"{L["Notebook.BlockPanel.RemainingCases"]}: {Block.OutputCaseView.Rows.Count:N0}";
            }

            return $"{L["Notebook.BlockPanel.RemainingCases"]}: N/A";
        }

        /// <summary>
        /// Turns the calculator block into its base-knowledge text and hands it to the browser
        /// download helper, named after the title; a block titled "Revenue" downloads
        /// "Revenue-chat.txt". Any failure is wrapped in a ValdetorException and shown to the user
        /// instead of propagating.
        /// </summary>
        private async Task ExportBlockText(CalculatorBlock block)
        {
            try
            {
                var blockText = block.GenerateBaseKnowledge().ToFullText();
                await ExportDataService.DownloadData(blockText, block.Title + "-chat.txt");
            }
            catch (Exception e)
            {
                MessageService?.ShowError(new ValdetorException("Error exporting block text", e));
            }
        }

        /// <summary>
        /// Detaching the execution handler stops the block from calling SetBlockParameters on a
        /// disposed component after it leaves the page.
        /// </summary>
        public void Dispose()
        {
            SessionBus?.Unsubscribe(this.SubscriptionId);
            if (Block != null)
                Block.ExecutedEvent -= Block_ExecutedEvent;
        }

        /// <summary>
        /// Sequence numbers are literals so Blazor's diff can match frames between renders.
        /// Fragments passed to child components are rendered by those children, which is why
        /// MenuItem and the export fragment number from zero.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (Block == null)
            {
                return;
            }

            // The dialog is emitted as a sibling ahead of the header div, so it appears only while
            // ShowInformationDialog is set.
            if (ShowInformationDialog)
            {
                builder.OpenComponent<BlockInformationDialog>(0);
                builder.AddComponentParameter(1, "Block", Block);
                builder.AddComponentParameter(2, "BlockType", BlockType);
                builder.AddComponentParameter(3, "ParentNotebook", Block?.Notebook);
                builder.AddComponentParameter(4, "HasError", PanelComponent?.HasError ?? false);
                builder.AddComponentParameter(5, "IsWarning", PanelComponent?.IsWarning ?? false);
                builder.AddComponentParameter(6, "ErrorMessage", PanelComponent?.ErrorMessage);
                builder.AddComponentParameter(7, "ExecutionTime", GetExecutionTimeDisplay());
                // Created with this component as receiver, so clearing the flag re-renders the
                // header and removes the dialog.
                builder.AddComponentParameter(8, "OnClose", EventCallback.Factory.Create(this, () => { ShowInformationDialog = false; }));
                builder.CloseComponent();
            }

            builder.OpenElement(9, "div");
            // The bottom border is present only when expanded, so it separates the title row from
            // the parameters below it.
            builder.AddAttribute(10, "class", "tw-flex tw-flex-col tw-text-headertext " + (IsCollapse ? "" : "tw-border-b ") + "  tw-p-2 tw-w-full");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "tw-flex tw-items-center  tw-space-x-3 tw-w-full");

            // The drag handle also requires the AnalysisManagePolicy; users who do not meet it get
            // no handle even in edit mode.
            if (!ReadOnlyMode && !DisableReorder)
            {
                builder.OpenComponent<AuthorizeView>(13);
                builder.AddComponentParameter(14, "Policy", "AnalysisManagePolicy");
                builder.AddAttribute(15, "Authorized", (RenderFragment<AuthenticationState>)(context => dragBuilder =>
                {
                    dragBuilder.OpenElement(16, "div");
                    dragBuilder.AddAttribute(17, "class", "tw-cursor-move block-drag-handle");
                    dragBuilder.AddAttribute(18, "draggable", "true");
                    dragBuilder.AddAttribute(19, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnReOrderStart.InvokeAsync(EventCallback.Empty)));
                    dragBuilder.AddMarkupContent(20, DragHandleSvg);
                    dragBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            // A right caret marks the collapsed state and a down caret the expanded one; clicking
            // it calls the toggling CollapseContent overload.
            builder.OpenElement(21, "i");
            builder.AddAttribute(22, "class", "tw-cursor-pointer tw-p-1 tw-w-4 " + (IsCollapse ? "fas fa-caret-right" : "fas fa-caret-down"));
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CollapseContent()));
            builder.CloseElement();

            builder.OpenElement(25, "i");
            builder.AddAttribute(26, "class", "fas " + BlockHeaderIcon + " tw-text-sm");
            builder.CloseElement();

            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "tw-font-Poppins tw-font-medium tw-text-sm tw-overflow-hidden tw-grow");
            builder.AddAttribute(30, "title", GetBlockTooltip());
            builder.AddContent(31, Block.Title);
            builder.CloseElement();

            // The error marker appears only when the panel reports an error. Users meeting
            // ValdetorAdminPolicy see the panel's message in the tooltip, while others see a
            // generic sentence; both share ErrorLevelCss, so warnings show in yellow.
            if (PanelComponent != null && PanelComponent.HasError)
            {
                builder.OpenComponent<AuthorizeView>(32);
                builder.AddComponentParameter(33, "Policy", "ValdetorAdminPolicy");
                builder.AddAttribute(34, "Authorized", (RenderFragment<AuthenticationState>)(context => errorBuilder =>
                {
                    errorBuilder.OpenElement(35, "i");
                    errorBuilder.AddAttribute(36, "class", "fas fa-exclamation-triangle tw-text-sm  " + ErrorLevelCss(true) + " tw-cursor-help");
                    errorBuilder.AddAttribute(37, "title", $"{L["Notebook.BlockPanel.Error"]}: {PanelComponent.ErrorMessage}");
                    errorBuilder.CloseElement();
                }));
                builder.AddAttribute(38, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => errorBuilder =>
                {
                    errorBuilder.OpenElement(39, "i");
                    errorBuilder.AddAttribute(40, "class", "fas fa-exclamation-triangle tw-text-sm  " + ErrorLevelCss(true) + " tw-cursor-help");
                    errorBuilder.AddAttribute(41, "title", (string)L["Notebook.BlockPanel.AnErrorHasOccurred"]);
                    errorBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            // Shown while the block still needs feedback. A successful submission sets
            // FeedbackRequired to false, and the prompt is then left out on the next render.
            if (Block.FeedbackRequired)
            {
                builder.OpenComponent<ChatBotFeedBack>(42);
                builder.AddComponentParameter(43, "EntityId", (Guid?)Block.BlockId);
                builder.AddComponentParameter(44, "OnChatbotFeedbackSubmitted", EventCallback.Factory.Create<bool>(this, (bool feedbackSubmitted) =>
                {
                    Block.FeedbackRequired = !feedbackSubmitted;
                }));
                builder.CloseComponent();
            }

            // Filter blocks show their remaining case count both as visible text and as the hover
            // title.
            if (Block is FilterBlock)
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "tw-text-headertext tw-rounded-lg tw-font-semibold tw-font-Poppins tw-flex tw-flex-col tw-justify-center tw-items-center tw-text-xs");
                builder.AddAttribute(47, "title", GetRemainingCaseCount());
                builder.AddContent(48, GetRemainingCaseCount());
                builder.CloseElement();
            }

            // The dropdown is opened by the three-dot SVG, and its items come from BuildMenuItems
            // inside an absolutely positioned container aligned to the right.
            builder.OpenComponent<ValdetorDropdown>(49);
            builder.AddComponentParameter(50, "ScrollIntoView", (bool?)true);
            builder.AddComponentParameter(51, "AutoElevate", (bool?)true);
            builder.AddAttribute(52, "DropdownToggleTemplate", (RenderFragment)(toggleBuilder => toggleBuilder.AddMarkupContent(53, MenuToggleSvg)));
            builder.AddAttribute(54, "ChildContent", (RenderFragment)(containerBuilder =>
            {
                containerBuilder.OpenComponent<ValdetorDropdownItemsContainer>(55);
                containerBuilder.AddComponentParameter(56, "class", "tw-absolute tw-bg-background tw-right-0 tw-mt-0 tw-w-max tw-rounded-lg tw-shadow-lg tw-z-50 tw-font-Poppins tw-text-xs tw-text-headertext tw-overflow-hidden");
                containerBuilder.AddAttribute(57, "ChildContent", (RenderFragment)BuildMenuItems);
                containerBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            // Closes the title row; the outer column div stays open for the parameters area.
            builder.CloseElement();

            // Renders when expanded and the dictionary is non-empty, still null, or HideParameters
            // is set; only an empty dictionary with HideParameters false suppresses it. For
            // example, a null dictionary while expanded still shows the area.
            if (!IsCollapse && (HideParameters || BlockParameters == null || BlockParameters.Count != 0))
            {
                builder.OpenElement(181, "div");
                builder.AddAttribute(182, "class", "tw-w-full tw-pt-3 tw-px-8");
                // The global-qualified name is needed because this class has a property called
                // BlockParameters, which would otherwise hide the component type.
                builder.OpenComponent<global::valdetor.BlockViews.BlockParameters>(183);
                builder.AddComponentParameter(184, "DisplayBlockParameters", BlockParameters);
                builder.AddComponentParameter(185, "BlockType", (EBlockType?)BlockType);
                builder.AddComponentParameter(186, "HideParameters", HideParameters);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Assembles the menu in fixed groups whose visibility follows ReadOnlyMode, EditOnlyMode,
        /// the hide flags, the block type and the authorization policies. Sequence numbers step by
        /// nine, which leaves room because each AddDropdownItem call uses two. Every click goes
        /// through HandleCommand except the text export.
        /// </summary>
        private void BuildMenuItems(RenderTreeBuilder menu)
        {
            if (!ReadOnlyMode)
            {
                AddDropdownItem(menu, 58, MenuItem(MenuItemCss, () => HandleCommand(EBlockCommand.Rename), EditSvg, "Notebook.BlockMenu.Edit"));
                AddDropdownItem(menu, 67, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.InsertBefore), InsertBeforeSvg, "Notebook.BlockMenu.InsertBefore"));
                AddDropdownItem(menu, 76, MenuItem(MenuItemCss, () => HandleCommand(EBlockCommand.InsertAfter), InsertAfterSvg, "Notebook.BlockMenu.InsertAfter"));

                if (!HideCopyButton)
                {
                    AddDropdownItem(menu, 85, MenuItem(MenuItemCss, () => HandleCommand(EBlockCommand.Copy), CopySvg, "Notebook.BlockMenu.Copy"));
                }
            }

            if (!EditOnlyMode)
            {
                AddDropdownItem(menu, 94, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.ShowData), ShowDataSvg, "Notebook.BlockMenu.ShowData"));
                // Export is wrapped in AuthorizeView's ChildContent, so only users meeting
                // AnalysisManagePolicy see the item.
                AddDropdownItem(menu, 103, exportBuilder =>
                {
                    exportBuilder.OpenComponent<AuthorizeView>(0);
                    exportBuilder.AddComponentParameter(1, "Policy", "AnalysisManagePolicy");
                    exportBuilder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)(context =>
                        MenuItem(MenuItemCss, () => HandleCommand(EBlockCommand.ExportData), ExportSvg, "Notebook.BlockMenu.ExportData")));
                    exportBuilder.CloseComponent();
                });

                // Text export is offered only for calculator blocks and only when
                // CyraNexStaticInfo.IsValdetorSass is set.
                if (Block is CalculatorBlock && CyraNexStaticInfo.IsValdetorSass)
                {
                    // The as-cast cannot yield null here because the condition above already
                    // matched CalculatorBlock.
                    AddDropdownItem(menu, 115, MenuItem(MenuItemCss, () => ExportBlockText(Block as CalculatorBlock), ExportSvg, "Notebook.BlockMenu.ExportText"));
                }
            }

            // Add-value items require edit rights, a non-base-knowledge block, the
            // AnalysisManagePolicy and a calculator block. They appear according to whether its
            // output is a single value, a data table, or both.
            if (!EditOnlyMode && !ReadOnlyMode && !IsBaseKnowledge)
            {
                menu.OpenComponent<AuthorizeView>(124);
                menu.AddComponentParameter(125, "Policy", "AnalysisManagePolicy");
                menu.AddAttribute(126, "Authorized", (RenderFragment<AuthenticationState>)(context => valueBuilder =>
                {
                    if (Block is CalculatorBlock)
                    {
                        if (CheckCalculatorOutputIsSingle(Block))
                        {
                            AddDropdownItem(valueBuilder, 127, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.AddSingleValue), AddValueSvg, "Notebook.BlockMenu.AddSingleValue"));
                        }

                        if (CheckCalculatorOutputIsDatatable(Block))
                        {
                            // The table item opens a new bordered group only when the single-value
                            // item above it was not rendered. If the output is a table but not a
                            // single value, AddTableSingleValue gets the top border.
                            var tableValueCss = MenuItemCss + " " + (CheckCalculatorOutputIsSingle(Block) ? "" : "tw-border-t-2");
                            AddDropdownItem(valueBuilder, 136, MenuItem(tableValueCss, () => HandleCommand(EBlockCommand.AddTableSingleValue), AddValueSvg, "Notebook.BlockMenu.AddSingleValue"));
                            AddDropdownItem(valueBuilder, 145, MenuItem(MenuItemCss, () => HandleCommand(EBlockCommand.AddMultiValue), AddValueSvg, "Notebook.BlockMenu.AddMultiValue"));
                        }
                    }
                }));
                menu.CloseComponent();
            }

            // Share is also dropped when the app runs as the desktop build.
            if (!EditOnlyMode && !HideShareButton && !CyraNexStaticInfo.IsDesktop)
            {
                AddDropdownItem(menu, 154, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.Share), ShareSvg, "Notebook.BlockMenu.Share"));
            }

            // Information is offered in every mode, since it only opens the local dialog.
            AddDropdownItem(menu, 163, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.Information), InformationSvg, "Notebook.BlockMenu.Information"));

            // Delete is offered only when the header is neither edit-only nor read-only, and it is
            // always the last item.
            if (!EditOnlyMode && !ReadOnlyMode)
            {
                AddDropdownItem(menu, 172, MenuItem(MenuItemBorderCss, () => HandleCommand(EBlockCommand.Delete), DeleteSvg, "Notebook.BlockMenu.Delete"));
            }
        }

        /// <summary>
        /// This wraps the content in an ValdetorDropdownItem and uses sequence and sequence + 1.
        /// Callers must leave at least two numbers free.
        /// </summary>
        private static void AddDropdownItem(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            // The given fragment becomes the dropdown item's ChildContent, so the item component
            // decides how the row is wrapped.
            builder.OpenComponent<ValdetorDropdownItem>(sequence);
            builder.AddAttribute(sequence + 1, "ChildContent", content);
            builder.CloseComponent();
        }

        /// <summary>
        /// Returns a fragment for one clickable row: the icon markup followed by a localized label
        /// looked up by key. The click is bound with this component as receiver, so the header
        /// re-renders after the awaited handler completes.
        /// </summary>
        private RenderFragment MenuItem(string cssClass, Func<Task> onClick, string iconSvg, string labelKey) => itemBuilder =>
        {
            itemBuilder.OpenElement(0, "div");
            itemBuilder.AddAttribute(1, "class", cssClass);
            itemBuilder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            itemBuilder.AddMarkupContent(3, iconSvg);
            itemBuilder.OpenElement(4, "div");
            itemBuilder.AddAttribute(5, "class", MenuLabelCss);
            itemBuilder.AddContent(6, (string)L[labelKey]);
            itemBuilder.CloseElement();
            itemBuilder.CloseElement();
        };
    }
}
