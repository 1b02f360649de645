/*
 * Runs a backup of the active project from a dialog and keeps its progress and outcome in private
 * flags. RunBackup sets the saving flag, starts the backup via Task.Run, then records completion
 * or an error message and logs the exception. Opening or cancelling clears the result state.
 */
using Microsoft.AspNetCore.Components;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public partial class MddBackupProjectDialog : ComponentBase
{
    [Inject]
    private MddProjectState ProjectState { get; set; } = null!;

    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>True while the backup is in progress.</summary>
    private bool _isSaving;

    /// <summary>True when the backup has already completed.</summary>
    private bool _backupCompleted;

    /// <summary>True when an error occurred during the backup.</summary>
    private bool _hasError;

    /// <summary>Error message shown when the backup fails.</summary>
    private string _errorMessage = string.Empty;

    /// <summary>
    /// Runs on every parameter update, so while open a previous completion or error is cleared; the
    /// saving flag is left alone.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (IsOpen)
        {
            _backupCompleted = false;
            _hasError = false;
            _errorMessage = string.Empty;
        }
    }

    private async Task RunBackup()
    {
        var project = ProjectState.ActiveProject;
        // Without an active project nothing changes.
        if (project == null)
        {
            return;
        }

        try
        {
            _isSaving = true;

            await Task.Run(() =>
            {
                project.CreateBackupAsync();
            });

            _backupCompleted = true;
        }
        catch (Exception ex)
        {
            _hasError = true;
            _errorMessage = $"Backup failed: {ex.Message}";
            Log.Error(ex, "MddBackupProjectDialog - Error creating project backup");
        }
        finally
        {
            // Cleared on success and failure alike.
            _isSaving = false;
        }
    }

    private async Task Cancel()
    {
        _isSaving = false;
        _backupCompleted = false;
        _hasError = false;
        _errorMessage = string.Empty;
        await OnClose.InvokeAsync();
    }
}
