/*
 * A Blazor dialog that collects a name, a connector type, and either a connection string or a
 * SQLite file from the project's databases directory, then saves them as a new ETL data source in
 * the selected tenant's database. Each time IsOpen turns from false to true, OnParametersSet
 * clears the form and reloads the connector names and the .db file list. Create checks the input
 * and refuses a duplicate name. It then encrypts the connection string with the tenant AES key and
 * IV, adds the record, and raises OnCreated before OnClose. Any failure is stored in
 * _errorMessage, which BuildRenderTree shows below the fields.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Compress;
using valdetor.DataDesigner.Blazor.Components.Shared;
using valdetor.DataDesigner.Blazor.Services;
using valdetor.DataDesigner.Common;
using valdetor.DataDesigner.Common.Database;
using valdetor.DataDesigner.Common.Database.Repository;
using valdetor.DataDesigner.Common.Models;
using valdetor.Engine.TranformData;
using System.IO;

namespace valdetor.DataDesigner.Blazor.Components.Dialogs;

public class MddCreateDataSourceDialog : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    [Parameter]
    public EventCallback OnCreated { get; set; }

    /// <summary>
    /// Compared with _type ignoring case, so a connector named sqlite or SQLITE both switch the
    /// form to the database-file picker.
    /// </summary>
    private const string SqliteType = "SQLITE";

    private string _name = string.Empty;
    /// <summary>
    /// Default type, also restored on every open; the select only writes _type when it fires
    /// onchange, so this value stays in place until the user picks an option.
    /// </summary>
    private string _type = "SQLSERVER";
    private string _connectionString = string.Empty;
    private string _selectedDatabase = string.Empty;
    /// <summary>
    /// Left null until typed, so a blank description is stored as null; typing and then clearing it
    /// stores an empty string instead.
    /// </summary>
    private string _description;
    /// <summary>
    /// Null hides the error block in the render tree; any non-null value, even an empty one,
    /// renders it.
    /// </summary>
    private string _errorMessage;
    /// <summary>
    /// Holds IsOpen from the previous parameter set, so the reset runs only on the closed-to-open
    /// edge; without it every parent re-render while open would wipe what the user typed.
    /// </summary>
    private bool _wasOpen;
    private string[] _connectorTypes = Array.Empty<string>();
    private string[] _availableDatabases = Array.Empty<string>();

    /// <summary>
    /// Picks both which input is rendered and which one CanCreate requires.
    /// </summary>
    private bool _isSqlite => string.Equals(_type, SqliteType, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only the field for the current type counts. Example: type SQLITE, name "Sales", no file
    /// chosen gives false even if a connection string was typed before switching types.
    /// </summary>
    private bool CanCreate
        => !string.IsNullOrWhiteSpace(_name)
           && (_isSqlite ? !string.IsNullOrWhiteSpace(_selectedDatabase) : !string.IsNullOrWhiteSpace(_connectionString));

    protected override void OnParametersSet()
    {
        if (IsOpen && !_wasOpen)
        {
            _name = string.Empty;
            _type = "SQLSERVER";
            _connectionString = string.Empty;
            _selectedDatabase = string.Empty;
            _description = null;
            _errorMessage = null;
            // Both lists are loaded once per open, so .db files added while the dialog is open
            // appear only after it is reopened.
            _connectorTypes = ValdetorTransformConnectorFactory.GetAllConnectorNames();
            _availableDatabases = LoadAvailableDatabases();
        }

        _wasOpen = IsOpen;
    }

    /// <summary>
    /// Returns bare file names, without directory, of the top-level *.db files sorted by the
    /// default string comparer, or an empty array when the directory is missing, which makes the
    /// form show the "No databases found" message.
    /// </summary>
    private string[] LoadAvailableDatabases()
    {
        var databasesPath = ProjectState.DatabasesDirectoryPath;

        if (!Directory.Exists(databasesPath))
        {
            return Array.Empty<string>();
        }

        var directory = new DirectoryInfo(databasesPath);
        var dbFiles = directory.GetFiles("*.db");
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Select(dbFiles, f => f.Name), n => n));
    }

    /// <summary>
    /// _selectedDatabase holds only a file name, so the full path is resolved here at create time
    /// by joining it to the databases directory after "DataSource=".
    /// </summary>
    private string BuildSqliteConnectionString(string databaseFileName)
    {
        var dbPath = Path.Combine(ProjectState.DatabasesDirectoryPath, databaseFileName);
        return "DataSource=" + dbPath;
    }

    private async Task Create()
    {
        // Checked again here because the button's Disabled value reflects the last render, not
        // necessarily the current fields.
        if (!CanCreate)
        {
            return;
        }

        try
        {
            // Without a tenant the method returns with no message, and the dialog stays open.
            if (!ProjectState.IsTenantSelected)
            {
                return;
            }

            var database = new ValdetorDataDesignerDatabase(ProjectState.TenantDatabasePath);
            var repository = new EtlDatasourceRepository(database);

            // Duplicate check by name before inserting; how names are matched is decided by the
            // repository's Find.
            var existing = repository.Find(_name);

            if (existing != null)
            {
                _errorMessage = "A data source named '" + _name + "' already exists.";
                return;
            }

            // Only the active field's value is encrypted and stored; a connection string typed
            // before switching to SQLite is dropped here.
            var encryptedConnectionString = EncryptionAesHelper.EncryptStringToString(
                _isSqlite ? BuildSqliteConnectionString(_selectedDatabase) : _connectionString,
                TenantStorageHelper.AesEncryptionKey,
                TenantStorageHelper.AesEncryptionIv);

            var datasource = new TblEtlDatasource
            {
                DatasourceName = _name,
                DatasourceType = _type,
                ConnectionString = encryptedConnectionString,
                Description = _description,
                CreatedBy = "DataDesigner",
            };

            // OnCreated is awaited before OnClose, so the parent's created handler finishes before
            // the close handler runs; neither runs if Add throws.
            repository.Add(datasource);
            await OnCreated.InvokeAsync();
            await OnClose.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Any exception from the repository or the encryption shows its raw message, and the
            // dialog stays open for another try.
            _errorMessage = ex.Message;
        }
    }

    private async Task Cancel()
    {
        await OnClose.InvokeAsync();
    }

    /// <summary>
    /// Sequence numbers are fixed per call site so Blazor's diff can match frames between renders;
    /// loop bodies reuse the same numbers on every pass, which is expected, and new markup needs
    /// new numbers rather than a renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        const string labelClass = "tw-text-neutral-300 tw-text-xs tw-font-medium tw-block tw-mb-1";
        const string fieldClass = "tw-w-full tw-bg-neutral-900 tw-border tw-border-neutral-600 tw-rounded tw-px-3 tw-py-1.5 tw-text-neutral-200 tw-text-sm focus:tw-outline-none focus:tw-border-accent";

        builder.OpenComponent<MddDialog>(0);
        builder.AddComponentParameter(1, "IsOpen", IsOpen);
        builder.AddComponentParameter(2, "Title", "Create Data Source");
        builder.AddComponentParameter(3, "OnClose", EventCallback.Factory.Create(this, Cancel));
        builder.AddComponentParameter(4, "WidthClass", "tw-w-[500px]");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(6, "div");
            content.AddAttribute(7, "class", "tw-flex tw-flex-col tw-gap-3");

            // Name
            content.OpenElement(8, "div");
            content.AddMarkupContent(9, "<label class=\"" + labelClass + "\">Name</label>\r\n                ");
            content.OpenElement(10, "input");
            content.AddAttribute(11, "type", "text");
            content.AddAttribute(12, "class", fieldClass);
            content.AddAttribute(13, "placeholder", "e.g. Production SQL Server");
            // The value attribute, an oninput binder and SetUpdatesAttributeName together update
            // _name on every keystroke, so CanCreate and the Create button's Disabled state
            // refresh as the user types.
            content.AddAttribute(14, "value", BindConverter.FormatValue(_name));
            content.AddAttribute(15, "oninput", EventCallback.Factory.CreateBinder(this, value => _name = value, _name));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();

            content.AddMarkupContent(16, "\r\n            ");

            // Type
            content.OpenElement(17, "div");
            content.AddMarkupContent(18, "<label class=\"" + labelClass + "\">Type</label>\r\n                ");
            content.OpenElement(19, "select");
            content.AddAttribute(20, "class", fieldClass);
            content.AddAttribute(21, "value", BindConverter.FormatValue(_type));
            // The select binds on onchange, and each change re-renders to swap between the file
            // picker and the connection-string box.
            content.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, value => _type = value, _type));
            content.SetUpdatesAttributeName("value");

            foreach (var connectorType in _connectorTypes)
            {
                content.OpenElement(23, "option");
                content.AddAttribute(24, "value", connectorType);
                content.AddContent(25, connectorType);
                content.CloseElement();
            }

            content.CloseElement();
            content.CloseElement();

            // The field that is not shown keeps its value in memory, but Create and CanCreate
            // ignore it.
            if (_isSqlite)
            {
                // Database file
                content.OpenElement(26, "div");
                content.AddMarkupContent(27, "<label class=\"" + labelClass + "\">Database</label>");

                // With no files, no select is rendered, so _selectedDatabase stays empty and
                // Create stays disabled.
                if (_availableDatabases.Length == 0)
                {
                    content.AddMarkupContent(28, "<div class=\"tw-text-neutral-500 tw-text-xs tw-py-2\">No databases found. Upload or create a database first.</div>");
                }
                else
                {
                    content.OpenElement(29, "select");
                    content.AddAttribute(30, "class", fieldClass);
                    content.AddAttribute(31, "value", BindConverter.FormatValue(_selectedDatabase));
                    content.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, value => _selectedDatabase = value, _selectedDatabase));
                    content.SetUpdatesAttributeName("value");

                    // The empty-value first option maps back to an empty string, so choosing it
                    // clears the selection and disables Create again.
                    content.OpenElement(33, "option");
                    content.AddAttribute(34, "value");
                    content.AddContent(35, "-- Select a database --");
                    content.CloseElement();

                    foreach (var databaseName in _availableDatabases)
                    {
                        content.OpenElement(36, "option");
                        content.AddAttribute(37, "value", databaseName);
                        content.AddContent(38, databaseName);
                        content.CloseElement();
                    }

                    content.CloseElement();
                }

                content.CloseElement();
            }
            else
            {
                // Connection string
                content.OpenElement(39, "div");
                content.AddMarkupContent(40, "<label class=\"" + labelClass + "\">Connection String</label>\r\n                    ");
                content.OpenElement(41, "textarea");
                content.AddAttribute(42, "class", fieldClass + " tw-h-20 tw-resize-none tw-font-mono");
                content.AddAttribute(43, "placeholder", "Server=...;Database=...;");
                content.AddAttribute(44, "value", BindConverter.FormatValue(_connectionString));
                content.AddAttribute(45, "oninput", EventCallback.Factory.CreateBinder(this, value => _connectionString = value, _connectionString));
                content.SetUpdatesAttributeName("value");
                content.CloseElement();
                content.CloseElement();
            }

            // Description
            content.OpenElement(46, "div");
            content.AddMarkupContent(47, "<label class=\"" + labelClass + "\">Description (optional)</label>\r\n                ");
            content.OpenElement(48, "input");
            content.AddAttribute(49, "type", "text");
            content.AddAttribute(50, "class", fieldClass);
            content.AddAttribute(51, "value", BindConverter.FormatValue(_description));
            content.AddAttribute(52, "oninput", EventCallback.Factory.CreateBinder(this, value => _description = value, _description));
            content.SetUpdatesAttributeName("value");
            content.CloseElement();
            content.CloseElement();

            if (_errorMessage != null)
            {
                content.OpenElement(53, "div");
                content.AddAttribute(54, "class", "tw-text-red-400 tw-text-xs");
                content.AddContent(55, _errorMessage);
                content.CloseElement();
            }

            content.CloseElement();
        }));
        builder.AddAttribute(56, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenComponent<MddButton>(57);
            footer.AddComponentParameter(58, "Appearance", MddButtonAppearance.Neutral);
            footer.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create(this, Cancel));
            footer.AddAttribute(60, "ChildContent", (RenderFragment)(text => text.AddContent(61, "Cancel")));
            footer.CloseComponent();

            footer.AddMarkupContent(62, "\r\n        ");

            footer.OpenComponent<MddButton>(63);
            footer.AddComponentParameter(64, "Appearance", MddButtonAppearance.Accent);
            footer.AddComponentParameter(65, "OnClick", EventCallback.Factory.Create(this, Create));
            // Recomputed on every render from the current field values.
            footer.AddComponentParameter(66, "Disabled", !CanCreate);
            footer.AddAttribute(67, "ChildContent", (RenderFragment)(text => text.AddContent(68, "Create")));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    [Inject]
    private MddProjectState ProjectState { get; set; }
}
