/*
 * A Blazor dialog that creates an empty SQLite database file in the project's databases directory
 * and, when a tenant is selected, registers it as a SQLITE data source. The typed name becomes a
 * .db file name, which must be a bare file name that does not yet exist; opening and closing a
 * SqliteConnection creates the file. RegisterDataSource then stores an encrypted data source named
 * after the file without its extension, unless that name is already taken. OnParametersSet clears
 * the form on each closed-to-open change, and failures are logged while the user sees a fixed
 * message.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Data.Sqlite;
using valdetor.Compress;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using Serilog;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public class MddCreateDatabaseDialog : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnCreated { get; set; }

    private string _name = string.Empty;
    private string _errorMessage;
    private bool _wasOpen;

    /// <summary>
    /// Only rules out a blank name; the file name checks run inside Create.
    /// </summary>
    private bool CanCreate
        => !string.IsNullOrWhiteSpace(_name);

    protected override void OnParametersSet()
    {
        // The reset runs only when IsOpen goes from false to true, so re-renders while open keep
        // the typed name.
        if (IsOpen && !_wasOpen)
        {
            _name = string.Empty;
            _errorMessage = null;
        }

        _wasOpen = IsOpen;
    }

    private async Task Create()
    {
        if (!CanCreate)
        {
            return;
        }

        try
        {
            var databasesPath = ProjectState.DatabasesDirectoryPath;
            // Creates the directory if missing, and does nothing if it exists, so the existence
            // check and the connection below always have a folder to work in.
            Directory.CreateDirectory(databasesPath);

            // Adds the extension unless it is already present, ignoring case: "Sales" becomes
            // "Sales.db", while "Sales.DB" is kept as typed.
            var fileName = _name.EndsWith(".db", StringComparison.OrdinalIgnoreCase)
                ? _name
                : _name + ".db";

            // Rejects names with directory parts or invalid characters. Example: "a/b" becomes
            // "a/b.db", whose file name part is "b.db", so the two differ and the name is refused.
            if (fileName != Path.GetFileName(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                _errorMessage = "Database name must be a plain file name.";
                return;
            }

            var dbPath = Path.Combine(databasesPath, fileName);

            // An existing file is never opened, so an existing database is left untouched.
            if (File.Exists(dbPath))
            {
                _errorMessage = "Database '" + fileName + "' already exists.";
                return;
            }

            var connectionString = "Data Source=" + dbPath;

            // Microsoft.Data.Sqlite opens in read-write-create mode by default, so opening creates
            // the missing file, and closing at once leaves an empty database.
            await using (var connection = new SqliteConnection(connectionString))
            {
                await connection.OpenAsync();
                await connection.CloseAsync();

                // Runs after the file exists; if registration throws, the catch shows the generic
                // error, and a retry with the same name then stops at the already-exists check.
                RegisterDataSource(fileName, dbPath);
                await OnCreated.InvokeAsync();
                await OnClose.InvokeAsync();
            }
        }
        catch (Exception ex)
        {
            // The exception and the raw name go to the log, while the user sees only the fixed
            // message below.
            Log.Error(ex, "MddCreateDatabaseDialog - Error creating database {Name}", _name);
            _errorMessage = "Failed to create database. Check the name and try again.";
        }
    }

    /// <summary>
    /// Without a tenant the database file is still created, but no data source record is added. The
    /// record name drops the extension: "Sales.db" becomes "Sales".
    /// </summary>
    private void RegisterDataSource(string fileName, string dbPath)
    {
        if (!ProjectState.IsTenantSelected)
        {
            return;
        }

        var datasourceName = Path.GetFileNameWithoutExtension(fileName);
        var database = new ValdetorDataDesignerDatabase(ProjectState.TenantDatabasePath);
        var repository = new EtlDatasourceRepository(database);

        // A name already in use leaves the existing record unchanged, and the dialog still reports
        // success and closes.
        if (repository.Find(datasourceName) != null)
        {
            return; // already registered
        }

        // The stored value is "Data Source=" followed by the full file path, encrypted with the
        // same tenant key and IV as the data source dialog uses.
        var encryptedConnectionString = EncryptionAesHelper.EncryptStringToString(
            "Data Source=" + dbPath,
            TenantStorageHelper.AesEncryptionKey,
            TenantStorageHelper.AesEncryptionIv);

        var datasource = new TblEtlDatasource
        {
            DatasourceName = datasourceName,
            DatasourceType = "SQLITE",
            ConnectionString = encryptedConnectionString,
            Description = "Local SQLite database: " + fileName,
        };

        repository.Add(datasource);
        Log.Information("Auto-created data source '{DatasourceName}' for database {FileName}", datasourceName, fileName);
    }

    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string labelClass = "tw-text-neutral-300 tw-text-xs tw-font-medium tw-block tw-mb-1";
        const string inputClass = "tw-flex-1 tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-1.5 tw-text-neutral-200 tw-text-sm focus:tw-outline-none focus:tw-border-accent";

        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Create Database");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[400px]");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");

            content.OpenElement(8, "div");
            content.AddMarkupContent(9, "<label class=\"" + labelClass + "\">Database name</label>\r\n                ");

            content.OpenElement(10, "div");
            content.AddAttribute(11, "class", "tw-flex tw-items-center tw-gap-1");

            content.OpenElement(12, "input");
            content.AddAttribute(13, "type", "text");
            content.AddAttribute(14, "class", inputClass);
            content.AddAttribute(15, "placeholder", "my_database");
            content.AddAttribute(16, "value", BindConverter.FormatValue(_name));
            content.AddAttribute(17, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();

            content.AddMarkupContent(18, "\r\n                    ");
            // The suffix is only a visual hint; Create adds the extension itself when it is
            // missing.
            content.AddMarkupContent(19, "<span class=\"tw-text-neutral-500 tw-text-sm\">.db</span>");
            content.CloseElement();
            content.CloseElement();

            if (_errorMessage != null)
            {
                content.OpenElement(20, "div");
                content.AddAttribute(21, "class", "tw-text-red-400 tw-text-xs");
                content.AddContent(22, _errorMessage);
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.AddAttribute(23, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenComponent<MddButton>(24);
            footer.AddComponentParameter(25, "Appearance", MddButtonAppearance.Neutral);
            footer.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create(this, Cancel));
            footer.AddAttribute(27, "ChildContent", (RenderFragment)(text => text.AddContent(28, "Cancel")));
            footer.CloseComponent();

            footer.AddMarkupContent(29, "\r\n        ");

            footer.OpenComponent<MddButton>(30);
            footer.AddComponentParameter(31, "Appearance", MddButtonAppearance.Accent);
            footer.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create(this, Create));
            footer.AddComponentParameter(33, "Disabled", !CanCreate);
            footer.AddAttribute(34, "ChildContent", (RenderFragment)(text => text.AddContent(35, "Create")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    [Inject]
    private MddProjectState ProjectState { get; set; }
}
