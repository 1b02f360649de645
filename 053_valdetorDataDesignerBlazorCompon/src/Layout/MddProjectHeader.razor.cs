/*
 * Draws the header bar of the ETL workspace by building the render tree by hand. The project name
 * is always shown, but the file, project and assistant buttons appear only while the injected
 * project state reports an open project. The component subscribes to the state's change event,
 * recomputes its cached values through OnParametersSet and then re-renders. After a render,
 * OnAfterRenderAsync counts the active project's tables on a background thread once per project
 * instance, which drives a warning when there are many tables. Each button handler checks again
 * that a project is open before it invokes the matching parent callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.LocalLlm;
using valdetor.Studio.Types;
using Serilog;
using System;
using System.IO;

namespace valdetor.DataDesigner.Blazor.Components.Layout
{
    /// <summary>
    /// Project header for the ETL workspace. Shows the active project name and, while a
    /// project is open, the file, build, backup and assistant buttons.
    /// </summary>
    public class MddProjectHeader : ComponentBase, IDisposable
    {
        /// <summary>
        /// Shared project state that the header reads for the open flag, name, active project and
        /// ETL directory; its change event is subscribed in OnInitialized and released in Dispose.
        /// </summary>
        [Inject]
        private MddProjectState ProjectState { get; set; }

        /// <summary>
        /// Parent-supplied callbacks, one per button; each is forwarded by its handler only while a
        /// project is open, and one left unbound completes without doing anything.
        /// </summary>
        [Parameter] public EventCallback OnBuild { get; set; }
        [Parameter] public EventCallback OnDatabaseBrowser { get; set; }
        [Parameter] public EventCallback OnBackup { get; set; }
        [Parameter] public EventCallback OnAIBuilder { get; set; }
        [Parameter] public EventCallback OnDatabaseAssistant { get; set; }
        [Parameter] public EventCallback OnEtlAssistant { get; set; }
        [Parameter] public EventCallback OnNewFile { get; set; }
        [Parameter] public EventCallback OnSave { get; set; }
        [Parameter] public EventCallback OnSaveAll { get; set; }
        [Parameter] public EventCallback OnLocalSqlAssistant { get; set; }

        /// <summary>
        /// Returns true if a build can be performed (project is open)
        /// </summary>
        private bool _canBuild => ProjectState.IsProjectOpen;

        // Table count cache — reset when the project closes or changes, refreshed after render.
        private int _tableCount;

        // Threshold above which a "may slow down builds" warning is shown next to the buttons.
        private const int TableWarningThreshold = 50;

        /// <summary>
        /// The three button styles are identical except for horizontal padding (px-1.5 for
        /// icon-only buttons, px-2 for labelled ones) and text colour (purple for the local-model
        /// button).
        /// </summary>
        private const string IconButtonCss = "tw-text-xs tw-px-1.5 tw-py-1 tw-rounded tw-flex tw-items-center tw-gap-1 tw-text-neutral-300 hover:tw-bg-neutral-700 tw-cursor-pointer";
        private const string LabelButtonCss = "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-flex tw-items-center tw-gap-1 tw-text-neutral-300 hover:tw-bg-neutral-700 tw-cursor-pointer";
        private const string LocalButtonCss = "tw-text-xs tw-px-2 tw-py-1 tw-rounded tw-flex tw-items-center tw-gap-1 tw-text-purple-300 hover:tw-bg-neutral-700 tw-cursor-pointer";
        /// <summary>
        /// Raw markup inserted through AddMarkupContent between button groups, not a component or
        /// element frame.
        /// </summary>
        private const string Separator = "<div class=\"tw-w-px tw-h-4 tw-bg-neutral-700 tw-mx-1\"></div>";

        /// <summary>
        /// True when a local SQL model has been downloaded to the project Models folder.
        /// Gates the Local SQL Assistant button.
        /// </summary>
        private bool _localModelAvailable;

        /// <summary>
        /// Sequence numbers are fixed literals per call site so the renderer's diff can match
        /// frames between renders; the ranges inside the conditional blocks (9–76 and 78–84) do not
        /// overlap the unconditional ones, so a block that appears or disappears is told apart.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Outer 36px-high flex row that holds the title, the optional button group, a spacer
            // and the optional warning; it is closed by the last CloseElement in this method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-w-full tw-flex tw-items-center tw-bg-neutral-800/50 tw-border-b tw-border-neutral-700 tw-px-3 tw-flex-shrink-0");
            builder.AddAttribute(2, "style", "height: 36px;");

            // Project title
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tw-flex tw-items-center tw-gap-2");
            builder.AddMarkupContent(5, "<i class=\"fas fa-folder-open tw-text-neutral-400 tw-text-sm\"></i>\r\n        ");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "tw-text-neutral-200 tw-text-sm tw-font-medium");
            // With no active name, a fixed placeholder is shown instead of an empty span.
            builder.AddContent(8, ProjectState.ActiveProjectName ?? "No project loaded");
            builder.CloseElement();
            builder.CloseElement();

            // When no project is open, the whole button group is skipped, so none of the handlers
            // below can be reached from this render.
            if (ProjectState.IsProjectOpen)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "tw-flex tw-items-center tw-gap-1 tw-ml-3");

                // File buttons
                builder.OpenElement(11, "button");
                builder.AddAttribute(12, "class", IconButtonCss);
                builder.AddAttribute(13, "title", "New File");
                // Using this component as the receiver means the component re-renders after the
                // handler's task completes.
                builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleNewFile));
                builder.AddMarkupContent(15, "<i class=\"fas fa-file-medical tw-text-xs\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n            ");

                builder.OpenElement(17, "button");
                builder.AddAttribute(18, "class", IconButtonCss);
                builder.AddAttribute(19, "title", "Save");
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSave));
                builder.AddMarkupContent(21, "<i class=\"fas fa-save tw-text-xs\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(22, "\r\n            ");

                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "class", IconButtonCss);
                builder.AddAttribute(25, "title", "Save All");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleSaveAll));
                builder.AddMarkupContent(27, "<i class=\"fas fa-save tw-text-xs\"></i>\r\n                <i class=\"fas fa-asterisk tw-text-[6px] tw-text-accent tw--ml-0.5\"></i>");
                builder.CloseElement();
                builder.AddMarkupContent(28, "\r\n\r\n            " + Separator + "\r\n\r\n            ");

                // Project buttons
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", LabelButtonCss);
                builder.AddAttribute(31, "title", "Database Browser");
                builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDatabaseBrowser));
                builder.AddMarkupContent(33, "<i class=\"fas fa-database tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(34, "<span>Browser</span>");
                builder.CloseElement();
                builder.AddMarkupContent(35, "\r\n            ");

                builder.OpenElement(36, "button");
                builder.AddAttribute(37, "class", LabelButtonCss);
                builder.AddAttribute(38, "title", "Build Project");
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBuild));
                builder.AddMarkupContent(40, "<i class=\"fas fa-hammer tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(41, "<span>Build</span>");
                builder.CloseElement();
                builder.AddMarkupContent(42, "\r\n            ");

                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "class", LabelButtonCss);
                builder.AddAttribute(45, "title", "Backup Project");
                builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackup));
                builder.AddMarkupContent(47, "<i class=\"fas fa-archive tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(48, "<span>Backup</span>");
                builder.CloseElement();
                builder.AddMarkupContent(49, "\r\n\r\n            " + Separator + "\r\n\r\n            ");

                // Assistant buttons
                builder.OpenElement(50, "button");
                builder.AddAttribute(51, "class", LabelButtonCss);
                builder.AddAttribute(52, "title", "Database Assistant - Explore schema, write SQL queries, understand your data");
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDatabaseAssistant));
                builder.AddMarkupContent(54, "<i class=\"fas fa-search-plus tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(55, "<span>DB Assistant (Beta)</span>");
                builder.CloseElement();
                builder.AddMarkupContent(56, "\r\n            ");

                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", LabelButtonCss);
                builder.AddAttribute(59, "title", "ETL Query Assistant - Build process mining event logs");
                builder.AddAttribute(60, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleEtlAssistant));
                builder.AddMarkupContent(61, "<i class=\"fas fa-robot tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(62, "<span>ETL Assistant (Beta)</span>");
                builder.CloseElement();
                builder.AddMarkupContent(63, "\r\n            ");

                builder.OpenElement(64, "button");
                builder.AddAttribute(65, "class", LabelButtonCss);
                builder.AddAttribute(66, "title", "AI Event Log Builder - Guided workflow to build event logs");
                builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAIBuilder));
                builder.AddMarkupContent(68, "<i class=\"fas fa-magic tw-text-xs\"></i>\r\n                ");
                builder.AddMarkupContent(69, "<span>AI Event Log Builder (Beta)</span>");
                builder.CloseElement();

                // Both the per-project model check from OnParametersSet and the static global
                // switch must allow the local assistant before its separator and button are
                // emitted.
                if (_localModelAvailable && !CyraNexStaticInfo.LocalLlmDisabled)
                {
                    builder.AddMarkupContent(70, Separator + "\r\n                ");
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", LocalButtonCss);
                    builder.AddAttribute(73, "title", "Local SQL Assistant - Write SQL queries using a local AI model (no cloud)");
                    builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleLocalSqlAssistant));
                    builder.AddMarkupContent(75, "<i class=\"fas fa-microchip tw-text-xs\"></i>\r\n                    ");
                    builder.AddMarkupContent(76, "<span>Local SQL Assistant</span>");
                    builder.CloseElement();
                }

                // Closes the button-group div opened at the start of the open-project block.
                builder.CloseElement();
            }

            // The flex-1 spacer takes up the free width, which pushes the table warning to the
            // right edge.
            builder.AddMarkupContent(77, "<div class=\"tw-flex-1\"></div>");

            // Large project warning
            if (_tableCount > TableWarningThreshold)
            {
                // Shown only when the count is strictly above the threshold, so 51 tables shows
                // the warning and exactly 50 does not.
                builder.OpenElement(78, "div");
                builder.AddAttribute(79, "class", "tw-flex tw-items-center tw-gap-1.5 tw-text-yellow-400 tw-text-xs tw-mr-2");
                builder.AddAttribute(80, "title", "Large number of tables may slow down builds");
                builder.AddMarkupContent(81, "<i class=\"fas fa-exclamation-triangle tw-text-[10px]\"></i>\r\n            ");
                builder.OpenElement(82, "span");
                // The number and the word are separate content frames, so "120 tables" renders
                // without any string building.
                builder.AddContent(83, _tableCount);
                builder.AddContent(84, " tables");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        // The header shows the project that is open now, so it renders again when the project state changes.
        protected override void OnInitialized() => ProjectState.OnStateChanged += HandleStateChanged;

        /// <summary>
        /// The event may be raised outside the renderer's context, so InvokeAsync moves the work
        /// onto it; OnParametersSet is called directly because no parameter changed, and it
        /// recomputes the model flag and table-count cache before StateHasChanged queues the render
        /// whose OnAfterRenderAsync reloads the count.
        /// </summary>
        private void HandleStateChanged() => InvokeAsync(() => { OnParametersSet(); StateHasChanged(); });

        /// <summary>
        /// Unsubscribing stops the shared state from calling back into, and keeping reachable, a
        /// component that has been removed.
        /// </summary>
        public void Dispose() => ProjectState.OnStateChanged -= HandleStateChanged;

        /// <summary>
        /// Refresh the local SQL model availability flag whenever the project changes.
        /// The model lives under &lt;project ETL&gt;/Models.
        /// </summary>
        protected override void OnParametersSet()
        {
            try
            {
                // Building the path throws InvalidOperationException when no project directory is
                // available yet, and the catch below treats that as no model.
                var modelsPath = Path.Combine(ProjectState.ETLDirectoryPath!, "Models");
                var setupConfig = new LocalLlmConfig { ModelDirectory = modelsPath };
                // Availability is decided by LocalLlmConfig for the Models folder inside the ETL
                // directory, so switching projects can switch the local assistant button on or
                // off.
                _localModelAvailable = setupConfig.IsModelAvailable;
            }
            catch (InvalidOperationException)
            {
                // Project isn't yet open.
                _localModelAvailable = false;
            }

            // Reset table count whenever the project is closed so we don't flash stale data.
            if (!ProjectState.IsProjectOpen)
            {
                _tableCount = 0;
                // Forgetting the cached project means that reopening the same project instance
                // still fails the identity check in OnAfterRenderAsync and re-reads its tables.
                _lastLoadedProject = null;
                return;
            }

            // Project just changed — drop the cached count until OnAfterRenderAsync refreshes it.
            if (!ReferenceEquals(ProjectState.ActiveProject, _lastLoadedProject))
            {
                // Only the count is cleared here; _lastLoadedProject keeps the old project, so the
                // next OnAfterRenderAsync sees the mismatch and loads the new count.
                _tableCount = 0;
            }
        }

        /// <summary>
        /// The project whose table count is currently cached; compared by identity
        /// so the count is only re-read when the project changes.
        /// </summary>
        private ProjectHelper? _lastLoadedProject;

        /// <summary>
        /// Runs after every render, but the identity guard means only the first render after a
        /// project change does any work, and renders with no active project return at once.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnAfterRenderAsync(bool firstRender)
        {
            // Capture the project, then read the table names on a background thread.
            var currentProject = ProjectState.ActiveProject;
            if (currentProject == null)
            {
                return;
            }

            if (ReferenceEquals(currentProject, _lastLoadedProject))
            {
                return;
            }
            // The project is marked as loaded before the await, so a render that happens while the
            // read is still running returns early instead of starting a second read; a failed read
            // is also not retried until the project changes or closes.
            _lastLoadedProject = currentProject;

            // The local copy is what the background lambda reads, so the read is bound to the
            // project chosen above even if the state changes meanwhile.
            var captured = currentProject;
            int newCount;
            try
            {
                // Task.Run keeps the table-name read off the render thread; a null result counts
                // as zero tables.
                var names = await System.Threading.Tasks.Task.Run(() => captured.GetTableNames());
                newCount = names?.Count ?? 0;
            }
            catch (System.IO.IOException ioEx)
            {
                Log.Debug(ioEx, "MddProjectHeader - GetTableNames IO failure (cache file likely missing)");
                // Any failure leaves the count at zero, which hides the warning rather than
                // showing a stale number.
                newCount = 0;
            }
            catch (System.InvalidOperationException invEx)
            {
                Log.Debug(invEx, "MddProjectHeader - GetTableNames called before project ready");
                newCount = 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "MddProjectHeader - Error getting table names");
                newCount = 0;
            }

            // Re-rendering only on a real change avoids an extra render; the render it does cause
            // returns early at the identity check, so the cycle ends there.
            if (newCount != _tableCount)
            {
                _tableCount = newCount;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Every handler checks _canBuild again because the project may close between the render
        /// that showed the button and the click.
        /// </summary>
        private async System.Threading.Tasks.Task HandleBuild()
        {
            if (_canBuild)
            {
                await OnBuild.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleDatabaseBrowser()
        {
            if (_canBuild)
            {
                await OnDatabaseBrowser.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleBackup()
        {
            if (_canBuild)
            {
                await OnBackup.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleAIBuilder()
        {
            if (_canBuild)
            {
                await OnAIBuilder.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleDatabaseAssistant()
        {
            if (_canBuild)
            {
                await OnDatabaseAssistant.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleEtlAssistant()
        {
            if (_canBuild)
            {
                await OnEtlAssistant.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleLocalSqlAssistant()
        {
            if (_canBuild)
            {
                await OnLocalSqlAssistant.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleNewFile()
        {
            if (_canBuild)
            {
                await OnNewFile.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleSave()
        {
            if (_canBuild)
            {
                await OnSave.InvokeAsync();
            }
        }

        private async System.Threading.Tasks.Task HandleSaveAll()
        {
            if (_canBuild)
            {
                await OnSaveAll.InvokeAsync();
            }
        }
    }
}
