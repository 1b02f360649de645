/*
 * Renders the start screen of the designer as a hand-built Blazor render tree and hands every user
 * choice back to the parent through event callbacks. On first initialization the component asks
 * the injected project state for all projects and keeps the six whose files were written most
 * recently; the recency of each project is found by scanning its directory tree. BuildRenderTree
 * then draws a header, the create and open buttons, the recent-project buttons when there are any,
 * a static quick start block, an optional local model button and static resource links. The
 * component only raises callbacks and never opens or creates a project itself.
 */
using System.Linq;
using System.Threading.Tasks;
using valdetor.Studio.Types;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.DataDesigner.Blazor.Components.Pages
{
    /// <summary>
    /// Welcome page displaying recent projects, a quick start guide,
    /// and buttons for creating a new project or opening an existing one.
    /// </summary>
    public class MddWelcomePage : ComponentBase
    {
        /// <summary>
        /// Shared project state that supplies the project list for the recent list, and the tenant
        /// selection and name shown in the header.
        /// </summary>
        [Inject]
        private valdetor.DataDesigner.Blazor.Services.MddProjectState ProjectState { get; set; } = null!;

        /// <summary>
        /// Called when the user clicks "Create Project"
        /// </summary>
        [Parameter]
        public EventCallback OnCreateProject { get; set; }

        /// <summary>
        /// Called when the user clicks "Open Project"
        /// </summary>
        [Parameter]
        public EventCallback OnOpenProject { get; set; }

        /// <summary>
        /// Called when the user clicks a recent project
        /// </summary>
        [Parameter]
        public EventCallback<string> OnProjectSelected { get; set; }

        [Parameter]
        public EventCallback OnTryCli { get; set; }

        /// <summary>
        /// Called when the user clicks "Set Up Local SQL Model"
        /// </summary>
        [Parameter]
        public EventCallback OnLocalModelSetup { get; set; }

        /// <summary>
        /// Starts as an empty array rather than null, so BuildRenderTree can test Length safely on
        /// any render; after loading it holds at most six projects, newest first.
        /// </summary>
        private valdetor.DataDesigner.Common.ProjectHelper[] _recentProjects = System.Array.Empty<valdetor.DataDesigner.Common.ProjectHelper>();

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            // Runs once per component instance, so projects created or changed later appear only
            // after the page is created again.
            LoadRecentProjects();
        }

        private void LoadRecentProjects()
        {
            // Only IOException is caught here; any other exception from listing or sorting escapes
            // to the caller.
            try
            {
                // Each project's sort key is computed once by OrderByDescending, so every project
                // directory is scanned once per load.
                var allProjects = ProjectState.GetAllProjects();
                // Sorts projects by their newest file time and keeps the first six; with nine
                // projects the three oldest are dropped. Projects whose key is DateTime.MinValue
                // sort last, and ties keep the order GetAllProjects returned because the sort is
                // stable.
                _recentProjects = allProjects
                    .OrderByDescending(p => GetLatestFileDate(p))
                    .Take(6)
                    .ToArray();
            }
            catch (System.IO.IOException)
            {
                // An empty list makes BuildRenderTree leave out the whole Recent Projects section
                // rather than show a partial list.
                _recentProjects = System.Array.Empty<valdetor.DataDesigner.Common.ProjectHelper>();
            }
        }

        /// <summary>
        /// Gets the most recent LastWriteTime among all files in the project directory.
        /// Falls back to DateTime.MinValue if the directory cannot be scanned.
        /// </summary>
        private static System.DateTime GetLatestFileDate(valdetor.DataDesigner.Common.ProjectHelper project)
        {
            // Both the directory scan and Max sit inside the try, so exceptions raised lazily
            // while files are enumerated are still caught here.
            try
            {
                var info = project.ProjectDirectoryInfo;
                // A missing or deleted directory gets the smallest possible date, which puts that
                // project at the end of the recent list.
                if (info == null || !info.Exists)
                    return System.DateTime.MinValue;
                // Searches every subdirectory recursively. DefaultIfEmpty keeps Max from throwing
                // on an empty directory; for example, files written at 09:00 and 14:30 give 14:30,
                // and no files give DateTime.MinValue. LastWriteTime is in local time.
                return info.EnumerateFiles("*", System.IO.SearchOption.AllDirectories)
                    .Select(f => f.LastWriteTime)
                    .DefaultIfEmpty(System.DateTime.MinValue)
                    .Max();
            }
            catch (System.IO.IOException)
            {
                // A directory that cannot be read is ranked as oldest instead of stopping the
                // whole recent list from loading.
                return System.DateTime.MinValue;
            }
            catch (System.UnauthorizedAccessException)
            {
                // Permission errors on any nested folder have the same effect and rank the project
                // as oldest.
                return System.DateTime.MinValue;
            }
        }

        /// <summary>
        /// Passes only the directory name, not a full path, so the parent must resolve the project
        /// from that name.
        /// </summary>
        private async Task OpenRecentProject(string projectName)
        {
            await OnProjectSelected.InvokeAsync(projectName);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The sequence numbers are fixed literals that the renderer uses to match elements
            // between renders, so changing them or reusing one at a different place would disturb
            // how updates are applied.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "tw-h-full tw-overflow-auto tw-bg-neutral-900");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tw-max-w-3xl tw-mx-auto tw-py-10 tw-px-6");

            // Header
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tw-text-center tw-mb-10");
            builder.AddMarkupContent(6, "<i class=\"fas fa-cubes tw-text-accent tw-text-4xl tw-mb-3\"></i>\r\n            ");
            builder.AddMarkupContent(7, "<h1 class=\"tw-text-neutral-100 tw-text-2xl tw-font-semibold\">valdetor Data Designer</h1>\r\n            ");
            builder.AddMarkupContent(8, "<p class=\"tw-text-neutral-400 tw-text-sm tw-mt-2\">Build event logs for process mining from SQL, Python, and YAML</p>");
            // The tenant line is added only while a tenant is selected; when it is missing,
            // sequence numbers 9 to 12 are skipped and the numbering of the rest stays the same.
            if (ProjectState.IsTenantSelected)
            {
                builder.OpenElement(9, "p");
                builder.AddAttribute(10, "class", "tw-text-neutral-500 tw-text-xs tw-mt-1");
                builder.AddContent(11, "Tenant: ");
                builder.AddContent(12, ProjectState.TenantName);
                builder.CloseElement();
            }
            // Closes the header div. It must come before the action grid opens, or the grid would
            // end up nested inside the header.
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n\r\n        ");

            // Create / open project actions
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "tw-grid tw-grid-cols-2 tw-gap-4 tw-mb-10");
            builder.OpenElement(16, "button");
            builder.AddAttribute(17, "class", "tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded-lg tw-p-5 hover:tw-border-accent tw-transition-colors tw-text-left tw-group");
            // The factory wraps the parent's callback so that a click runs the parent's handler.
            // The mouse event arguments are discarded because the callback takes no parameter.
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateProject));
            builder.AddMarkupContent(19, "<i class=\"fas fa-plus-circle tw-text-accent tw-text-xl tw-mb-2 group-hover:tw-scale-110 tw-transition-transform\"></i>\r\n                ");
            builder.AddMarkupContent(20, "<h3 class=\"tw-text-neutral-200 tw-text-sm tw-font-semibold\">Start New Project</h3>\r\n                ");
            builder.AddMarkupContent(21, "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Create a new ETL project from scratch</p>");
            builder.CloseElement();
            builder.AddMarkupContent(22, "\r\n            ");
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded-lg tw-p-5 hover:tw-border-accent tw-transition-colors tw-text-left tw-group");
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnOpenProject));
            builder.AddMarkupContent(26, "<i class=\"fas fa-folder-open tw-text-accent tw-text-xl tw-mb-2 group-hover:tw-scale-110 tw-transition-transform\"></i>\r\n                ");
            builder.AddMarkupContent(27, "<h3 class=\"tw-text-neutral-200 tw-text-sm tw-font-semibold\">Open Existing Project</h3>\r\n                ");
            builder.AddMarkupContent(28, "<p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">Open an ETL project from disk</p>");
            builder.CloseElement();
            builder.CloseElement();

            // Recent projects
            if (_recentProjects.Length != 0)
            {
                builder.OpenElement(29, "div");
                builder.AddAttribute(30, "class", "tw-mb-10");
                builder.AddMarkupContent(31, "<h2 class=\"tw-text-neutral-300 tw-text-sm tw-font-semibold tw-mb-3 tw-uppercase tw-tracking-wider\">Recent Projects</h2>\r\n                ");
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "tw-grid tw-grid-cols-3 tw-gap-3");
                // Every iteration reuses sequence numbers 34 to 42, and the buttons have no key,
                // so they are matched to earlier renders by position in the list.
                foreach (var project in _recentProjects)
                {
                    // Copying the name into a local inside the loop gives each click lambda its
                    // own value instead of a value shared across iterations.
                    string name = project.ProjectDirectoryInfo.Name;
                    builder.OpenElement(34, "button");
                    builder.AddAttribute(35, "class", "tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-p-3 hover:tw-border-accent tw-transition-colors tw-text-left");
                    // The lambda closes over this button's name, so clicking the second button
                    // raises OnProjectSelected with the second project's directory name.
                    builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenRecentProject(name)));
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "tw-flex tw-items-center tw-gap-2");
                    builder.AddMarkupContent(39, "<i class=\"fas fa-folder tw-text-neutral-500 tw-text-sm\"></i>\r\n                                ");
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "tw-text-neutral-200 tw-text-sm tw-truncate");
                    builder.AddContent(42, name);
                    builder.CloseElement();
                    // The first close ends the inner flex div and the second ends the button; the
                    // order must mirror the opens above.
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // Closes the three-column grid and then the section wrapper that was opened when
                // the list was not empty.
                builder.CloseElement();
                builder.CloseElement();
            }

            // Quick start
            builder.AddMarkupContent(43, "<div class=\"tw-mb-10\"><h2 class=\"tw-text-neutral-300 tw-text-sm tw-font-semibold tw-mb-3 tw-uppercase tw-tracking-wider\">Quick Start</h2>\r\n            <div class=\"tw-grid tw-grid-cols-3 tw-gap-3\"><div class=\"tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-p-4\"><div class=\"tw-flex tw-items-center tw-gap-2 tw-mb-2\"><span class=\"tw-bg-accent tw-text-white tw-rounded-full tw-w-5 tw-h-5 tw-flex tw-items-center tw-justify-center tw-text-xs tw-font-bold\">1</span>\r\n                        <span class=\"tw-text-neutral-200 tw-text-sm tw-font-medium\">Set Up Data Source</span></div>\r\n                    <p class=\"tw-text-neutral-500 tw-text-xs\">Configure a connection to your source database via the Data Sources panel.</p></div>\r\n                <div class=\"tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-p-4\"><div class=\"tw-flex tw-items-center tw-gap-2 tw-mb-2\"><span class=\"tw-bg-accent tw-text-white tw-rounded-full tw-w-5 tw-h-5 tw-flex tw-items-center tw-justify-center tw-text-xs tw-font-bold\">2</span>\r\n                        <span class=\"tw-text-neutral-200 tw-text-sm tw-font-medium\">Write SQL Queries</span></div>\r\n                    <p class=\"tw-text-neutral-500 tw-text-xs\">Define CaseAttributes and Activities using SQL. Use the toolbar to run and validate.</p></div>\r\n                <div class=\"tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded tw-p-4\"><div class=\"tw-flex tw-items-center tw-gap-2 tw-mb-2\"><span class=\"tw-bg-accent tw-text-white tw-rounded-full tw-w-5 tw-h-5 tw-flex tw-items-center tw-justify-center tw-text-xs tw-font-bold\">3</span>\r\n                        <span class=\"tw-text-neutral-200 tw-text-sm tw-font-medium\">Build & Push</span></div>\r\n                    <p class=\"tw-text-neutral-500 tw-text-xs\">Build your event log and push to cyraNex for process mining analysis.</p></div></div></div>");

            // Local AI model
            if (!CyraNexStaticInfo.LocalLlmDisabled)
            {
                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "class", "tw-mb-10");
                builder.AddMarkupContent(46, "<h2 class=\"tw-text-neutral-300 tw-text-sm tw-font-semibold tw-mb-3 tw-uppercase tw-tracking-wider\">Local AI Model</h2>\r\n            ");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "class", "tw-w-full tw-bg-neutral-800 tw-border tw-border-neutral-700 tw-rounded-lg tw-p-5 hover:tw-border-accent tw-transition-colors tw-text-left tw-group");
                builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnLocalModelSetup));
                builder.AddMarkupContent(50, "<div class=\"tw-flex tw-items-center tw-gap-4\"><i class=\"fas fa-microchip tw-text-accent tw-text-2xl group-hover:tw-scale-110 tw-transition-transform\"></i>\r\n                    <div><h3 class=\"tw-text-neutral-200 tw-text-sm tw-font-semibold\">Set Up Local SQL Model</h3>\r\n                        <p class=\"tw-text-neutral-500 tw-text-xs tw-mt-1\">\r\n                            Download or import a local AI model for SQL query assistance. No cloud services required -- runs entirely on your server.\r\n                        </p></div>\r\n                    <i class=\"fas fa-arrow-right tw-text-neutral-500 tw-ml-auto group-hover:tw-translate-x-1 tw-transition-transform\"></i></div>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // Resources
            builder.AddMarkupContent(51, "<div class=\"tw-mb-10\"><h2 class=\"tw-text-neutral-300 tw-text-sm tw-font-semibold tw-mb-3 tw-uppercase tw-tracking-wider\">Resources</h2>\r\n            <div class=\"tw-flex tw-flex-col tw-gap-2\"><a href=\"https://training.example/\" target=\"_blank\" rel=\"noopener\" class=\"tw-flex tw-items-center tw-gap-2 tw-text-accent tw-text-sm hover:tw-underline\"><i class=\"fas fa-graduation-cap tw-text-xs\"></i>\r\n                    <span>Getting Started - training.example</span></a>\r\n                <a href=\"https://docs.example/\" target=\"_blank\" rel=\"noopener\" class=\"tw-flex tw-items-center tw-gap-2 tw-text-accent tw-text-sm hover:tw-underline\"><i class=\"fas fa-book tw-text-xs\"></i>\r\n                    <span>Documentation - docs.example</span></a>\r\n                <a href=\"https://www.example/demo-data\" target=\"_blank\" rel=\"noopener\" class=\"tw-flex tw-items-center tw-gap-2 tw-text-accent tw-text-sm hover:tw-underline\"><i class=\"fas fa-database tw-text-xs\"></i>\r\n                    <span>Demo Data - Sample datasets for testing</span></a></div></div>");

            // Closes the centered content container and then the outermost scrolling div,
            // balancing the two opens at the top.
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
