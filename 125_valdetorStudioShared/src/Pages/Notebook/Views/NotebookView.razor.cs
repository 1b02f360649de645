/*
 * Blazor code-behind for a notebook view that takes the notebook and its display flags as
 * parameters. On initialization it fills in default options and forces the command bar hidden when
 * read-only. Once a reference to the wrapper component has been set, it exposes that component's
 * container id.
 */
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Studio.ErrorHandling;
using valdetor.Studio.Shared.Pages.Notebook.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using System.Reflection;
#nullable enable

namespace valdetor.Studio.Shared.Pages.Notebook.Views
{
    public partial class NotebookView : ComponentBase
    {
        [CascadingParameter]
        public ValdetorApplicationState ApplicationState { get; set; } = null!;

        [Parameter]
        public ValdetorNotebook Notebook { get; set; } = null!;

        [Parameter]
        public bool InMemory { get; set; } = false;

        [Parameter]
        public bool ReadOnly { get; set; } = false;

        [Parameter]
        public bool IsBaseKnowledge { get; set; } = false;

        [Parameter]
        public NotebookComponentOptions NotebookOptions { get; set; } = null!;

        [Parameter]
        public EventCallback OnNotebookEvent { get; set; }

        [Inject]
        public ILogger<NotebookView> Log { get; set; } = null!;

        [Inject]
        public MessageService MessageService { get; set; }

        #region Blazor

        /// <summary>
        /// Runs once before the first render, so a ReadOnly value that changes later does not hide
        /// the command bar again.
        /// </summary>
        protected override void OnInitialized()
        {
            // Set default options if not provided
            NotebookOptions ??= new NotebookComponentOptions();

            // Override HideCommandBar if read-only mode is active
            if (ReadOnly)
            {
                // This changes the options object the parent passed in, not a copy of it.
                NotebookOptions.HideCommandBar = true;
            }
        }

        #endregion

        #region Notebook Component Reference

        /// <summary>
        /// Not a parameter; it stays null until assigned, so GetNotebookContainerId returns null
        /// before then.
        /// </summary>
        public NotebookWrapperComponent NotebookWrapperReference { get; set; }

        public string GetNotebookContainerId()
        {
            if (NotebookWrapperReference != null)
            {
                return NotebookWrapperReference?.ContainerId;
            }
            else if (Log != null)
            {
                Log.LogInformation($"{nameof(NotebookWrapperReference)} returned null. {GetType().Name}::{MethodBase.GetCurrentMethod()}");
            }
            return null;
        }

        #endregion
    }
}
