/*
 * Handles the title bar of the investigations list: it opens the new-investigation and new-folder
 * dialogs, goes to the project overview, and moves investigations in and out as MCL text. Pasted
 * clipboard text or an uploaded .mcl file is first checked by deserializing it as an
 * MclConfiguration. The text is then kept in InvestigationMCLText and the dataset dialog is shown.
 * Picking a dataset runs HandleDatasetItemClick, which builds the investigation, files it in
 * CurrentFolder when one is set, adds it to the current project and raises OnInvestigationCopied.
 * Export walks the grid rows, writes an MCL zip entry for each investigation found in the current
 * project, and downloads the zip bytes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using System.IO;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using valdetor.Shared.Services;
using valdetor.SolutionIO;
using valdetor.SolutionIO.MCL;
using valdetor.Studio.Shared.Components;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Shared.Pages.Investigations
{
    public partial class InvestigationIndexTitleBar
    {
        /// <summary>
        /// Supplies the current project, user, tenant name and project id that navigation, paste
        /// and export all read.
        /// </summary>
        [CascadingParameter]
        public required ValdetorApplicationState ApplicationState { get; set; }

        [Parameter]
        public EventCallback OnFolderAdded { get; set; }

        [Parameter]
        public TblInvestigationFolder? CurrentFolder { get; set; }

        [Parameter]
        public InvestigationGrid? InvestigationGrid { get; set; }

        [Parameter]
        public required EventCallback OnInvestigationCopied { get; set; }

        [Inject]
        public required ClipboardService ClipboardService { get; set; }

        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required valdetor.Studio.ExportData.ExportDataService ExportDataService { get; set; }

        [Inject]
        public required valdetor.ComponentBus.ISessionBus SessionBus {get; set;}

        [Inject]
        public required valdetor.DatabaseRepository.ValdetorDbService DbService { get; set; }

        [Inject]
        public required NavigationManager NavManager { get; set; }

        [Inject]
        public required Microsoft.Extensions.Localization.IStringLocalizer<valdetor.Studio.Shared.Resources.SharedResources> L { get; set; }

        public bool ShowNewInvestigationDialog { get; private set; }

        public bool ShowNewFolderDialog { get; private set; }

        public bool DatasetDialogVisible { get; private set; }

        /// <summary>
        /// Holds the validated MCL between the paste or import step and the dataset choice;
        /// HandleDatasetItemClick reads it.
        /// </summary>
        public string? InvestigationMCLText { get; private set; }

        /// <summary>
        /// Set to true while HandleDatasetItemClick creates the investigation; each of that
        /// method's return paths and its catch set it back to false.
        /// </summary>
        public bool IsPasting { get; private set; }

        /// <summary>
        /// 0x100000 is 1,048,576 bytes. The same value gates the size check and is passed to
        /// OpenReadStream, whose own limit it replaces.
        /// </summary>
        public int ImportMCLMaxFileSize { get; set; } = 0x100000;

        public async Task OpenNewInvestigationDialog()
        {
            this.ShowNewInvestigationDialog = true;
            // Yields once before asking for a re-render, so the flag change is rendered after
            // control returns to the dispatcher.
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private void OpenProjectOverview()
        {
            // The project id becomes the route segment, e.g. id 42 navigates to
            // "project-overview/42".
            var projectId = this.ApplicationState.GetCurrentProjectId();
            this.NavManager.NavigateTo($"project-overview/{projectId}");
        }

        private async Task ShowAddFolderDialog()
        {
            ShowNewFolderDialog = true;
            await Task.Delay(1);
            await InvokeAsync(StateHasChanged);
        }

        private async Task HandleFolderAdded()
        {
            // Only relays the dialog's notification to the parent, which owns the folder list.
            await this.OnFolderAdded.InvokeAsync();
        }


        /// <summary>
        /// Clipboard entry point; failures while reading the clipboard or checking the text are
        /// shown as errors instead of being thrown to the UI.
        /// </summary>
        private async Task PasteInvestigation()
        {
            try
            {
                if (ClipboardService != null)
                {
                    var investigationMcl = await ClipboardService.ReadTextAsync();
                    await this.PasteInvestigation(investigationMcl);
                }
            }
            catch (Exception e)
            {
                MessageService?.ShowError(e);
            }
        }

        /// <summary>
        /// Shared by clipboard paste and file import. It only validates and stages the text;
        /// nothing is created until a dataset is picked.
        /// </summary>
        private async Task PasteInvestigation(string investigationMcl)
        {
            try
            {
                // Blank or whitespace-only text is ignored silently, with no message.
                if (!string.IsNullOrWhiteSpace(investigationMcl))
                {

                    // Deserializing is used only as a format check, and the resulting object is
                    // discarded. The literal text "null" deserializes to null and gets the first
                    // message, while text that is not valid JSON throws and gets the second.
                    try
                    {
                        //we try and deserialize the json to confirm that it's proper json.
                        if (Newtonsoft.Json.JsonConvert.DeserializeObject<MclConfiguration>(investigationMcl) == null)
                        {
                            MessageService?.ShowError("Ensure to copy investigation before pasting.");
                            return;
                        }
                    }
                    catch (Exception)
                    {
                        MessageService?.ShowError("Invalid data. Ensure to copy investigation before pasting.");
                        return;
                    }
                    // Staging the text and opening the dataset dialog hands control to
                    // HandleDatasetItemClick once the user picks a dataset.
                    this.InvestigationMCLText = investigationMcl;
                    this.DatasetDialogVisible = true;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);
                }
            }
            catch (Exception e)
            {
                MessageService.ShowError(e);
            }
        }

        private async Task ImportInvestigation(InputFileChangeEventArgs e)
        {
            try
            {
                // The size, name and extension checks run in that order, and each one stops with a
                // warning before any bytes are read.
                if (e.File != null)
                {
                    var file = e.File;

                    // Check if the file size exceeds the limit
                    if (file.Size > this.ImportMCLMaxFileSize)
                    {
                        this.MessageService?.ShowWarning("Unsupported file.");
                        return;
                    }

                    // Check the filename is valid
                    if (string.IsNullOrEmpty(file.Name))
                    {
                        this.MessageService?.ShowWarning("Unsupported filename.");
                        return;
                    }

                    // Check that it's a ValdeTor Configuration file
                    if (Path.GetExtension(file.Name) != ".mcl")
                    {
                        // The comparison is exact and case-sensitive: "a.mcl" passes, but "a.MCL"
                        // and "a.mcl.txt" are rejected.
                        this.MessageService?.ShowWarning("Unsupported file type.");
                        return;
                    }

                    // The whole file is read into one string, which the earlier size check keeps
                    // at 1 MiB or less.
                    var fileContents = await new StreamReader(file.OpenReadStream(this.ImportMCLMaxFileSize)).ReadToEndAsync();
                    await PasteInvestigation(fileContents);
                }
            }
            catch (Exception error)
            {
                this.MessageService?.ShowError("Unable to import investigation", error);
            }
        }

        /// <summary>
        /// Does nothing when no grid is attached. Only rows currently in InvestigationGrid.GridRows
        /// are exported.
        /// </summary>
        private async Task ExportAllInvestigations()
        {
            if (InvestigationGrid == null)
            {
                return;
            }
            // Maps zip entry paths to MCL text; the entries are written only after every row has
            // been collected.
            var mclFiles = new Dictionary<string, string>();

            using var memoryStream = new MemoryStream();
            using (var archive = new System.IO.Compression.ZipArchive(memoryStream, System.IO.Compression.ZipArchiveMode.Update))
            {
                // Grab all the rows from the investigation grid
                foreach (var row in InvestigationGrid.GridRows)
                {
                    if (row != null)
                    {
                        // if no folder then it's an investigation.
                        if (row.Folder == null)
                        {
                            if (row.Investigation != null)
                            {
                                // The grid row is used only for its id and name, and the full
                                // investigation is looked up in the current project. Ids missing
                                // from the project are skipped.
                                var investigation = ApplicationState?.GetCurrentProject()?.Investigations.FirstOrDefault(i => i.InvestigationId == row.Investigation.InvestigationId);
                                if (investigation != null)
                                {
                                    var mcl = valdetor.Engine.ConfigurationLanguage.MclWriter.SaveInvestigation(investigation);
                                    if (!string.IsNullOrWhiteSpace(mcl))
                                    {
                                        // A top-level investigation goes to the zip root, e.g.
                                        // "Alpha.mcl".
                                        mclFiles.Add($"{row.Investigation.InvestigationName}.mcl", mcl);
                                    }
                                }
                            }
                        }
                        else if (row.FolderInvestigations != null)
                        {
                            foreach (var investigationItem in row.FolderInvestigations)
                            {
                                var investigation = ApplicationState?.GetCurrentProject()?.Investigations.FirstOrDefault(i => i.InvestigationId == investigationItem.InvestigationId);
                                if (investigation != null)
                                {
                                    var mcl = valdetor.Engine.ConfigurationLanguage.MclWriter.SaveInvestigation(investigation);
                                    // The "/" in the key makes the zip entry sit under a directory
                                    // named after the folder, e.g. "Reports/Alpha.mcl".
                                    mclFiles.Add($"{row.Folder.FolderName}/{investigationItem.InvestigationName}.mcl", mcl);
                                }
                            }
                        }
                    }
                }

                foreach (var file in mclFiles)
                {
                    // Disposing the writer flushes the text into the entry before the next entry
                    // is created.
                    using (var writer = new StreamWriter(archive.CreateEntry(file.Key).Open()))
                    {
                        writer.Write(file.Value);
                    }
                }
            }

            // The archive was disposed when its using block ended, which writes the finished zip
            // into memoryStream. ToArray still works on a MemoryStream closed by that disposal.
            var buffer = memoryStream.ToArray();
            // The name is built from the tenant name, a fixed marker and the current UTC time.
            var fileName = $"{ApplicationState.GetCurrentTenantName()}"
                           + @"_investigations_"
                           + DateTime.UtcNow.ToString("yyyy_dd_MM_h:mm:ss tt")
                           + ".zip";

            await this.ExportDataService.Download(buffer, fileName);
        }

        /// <summary>
        /// Second half of paste and import: it turns the staged MCL into a stored investigation
        /// bound to the chosen dataset.
        /// </summary>
        private async Task HandleDatasetItemClick(TblDataset tblDataset)
        {
            try
            {
                IsPasting = true;
                // Hides the dataset dialog and shows the pasting state before the slow loading
                // work starts.
                DatasetDialogVisible = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);

                // The loaded log is used here only as a check that the dataset's log can be
                // obtained.
                var log = await ValdetorCache.GetOrLoadLogAsync(tblDataset);
                if (log == null)
                {
                    IsPasting = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    MessageService?.ShowError("Unable to load log.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(InvestigationMCLText))
                {
                    IsPasting = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    MessageService?.ShowError("Invalid data.");
                    return;
                }
                // Uses a fresh ReplaceGuidsList for each paste, together with the current user id.
                MclInvestigationReader mclInvestigationReader = new MclInvestigationReader(new ReplaceGuidsList(), DbService.Database, ApplicationState.GetCurrentUserId());
                // Creates the investigation against the picked dataset id and the current project
                // id, and returns null when nothing could be built.
                var tblInvestigation = mclInvestigationReader.CreateInvestigationFromMCL(InvestigationMCLText, tblDataset.DatasetId, ApplicationState.GetCurrentProjectId());

                if (tblInvestigation == null)
                {
                    IsPasting = false;
                    await Task.Delay(1);
                    await InvokeAsync(StateHasChanged);

                    MessageService?.ShowError("Unable to load investigation data.");
                    return;
                }

                //add investigation to folder
                if (CurrentFolder != null)
                {
                    // Adds the investigation to the folder in the database only when the list is
                    // showing a folder; otherwise it stays unfiled.
                    DbService.Database.Investigations.AddToFolder((Guid)tblInvestigation.InvestigationId, CurrentFolder.InvestigationFolderId);
                }

                //add investigaiton to project
                var project = ApplicationState.GetCurrentProject();
                // Reloads the stored investigation from the database and adds it to the in-memory
                // project, so later lookups such as export can find it.
                var projectInvestigation = new InvestigationIO(project.ProjectId, DbService.Database).LoadInvestigation(project.ProjectId, tblInvestigation.InvestigationId);
                project.AddInvestigation(projectInvestigation);
                IsPasting = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService?.ShowToast(new valdetor.Super.Components.Toast.ToastMessage()
                {
                    Content = "Investigation Paste Success",
                    Timeout = 3000
                });
                // Raised only on success, after IsPasting is cleared and the toast is shown, so
                // the parent can refresh its list.
                await OnInvestigationCopied.InvokeAsync();
            }
            catch (Exception e)
            {
                // Clears the pasting state before reporting, so a failure anywhere above does not
                // leave the bar stuck in the pasting state.
                IsPasting = false;
                await Task.Delay(1);
                await InvokeAsync(StateHasChanged);
                MessageService.ShowError(e);
            }
        }
    }
}
