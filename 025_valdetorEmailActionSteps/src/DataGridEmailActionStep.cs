/*
 * Builds and sends an email that shows selected tables from calculator blocks as HTML data grids,
 * optionally with the same tables attached as one Excel workbook and as separate CSV files.
 * Execute checks the parameter JSON, tenant, base URL and whether the tenant's email service is
 * off, then builds attachments, then renders the body, then sends. The three table builders select
 * tables the same way: each walks every notebook's calculator blocks and keeps the tables whose
 * block ID and index a selector names. A run mutates the instance: BaseUrl, EmailAttachments, Body
 * and ShouldSendEmail are written by one step and read by a later one.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.Email.ActionSteps.Helpers;
using valdetor.Email.Models;
using valdetor.Email.TemplateGenerator;
using valdetor.Email.TemplateModels;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Helpers;
using valdetor.Engine.IO.Excel;
using valdetor.Engine.ScriptEngine;
using valdetor.Helpers;
using valdetor.IO.Excel;
using valdetor.Studio.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Types;
using valdetor.SuperLogging;
using Newtonsoft.Json;
using System.Data;
using System.Globalization;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace valdetor.Email.ActionSteps;

/// <summary>
/// Configuration properties round-trip through LoadSettings and SaveSettings, while BaseUrl,
/// EmailAttachments and ShouldSendEmail are filled in during Execute.
/// </summary>
public class DataGridEmailActionStep : ActionStepBase, IActionStepEmail
{
    /// <summary>
    /// Selected data tables to generate data grids from
    /// </summary>
    public List<DataTableSelector> TableSelectors { get; set; } = new List<DataTableSelector>();

    /// <summary>
    /// Checked in Execute before the notebook list is walked; when true, a missing notebook list
    /// throws ArgumentNullException out of Execute instead of being recorded as a step error.
    /// </summary>
    public bool AttachExcelFiles { get; set; }
    public bool AttachCSVFiles { get; set; }

    /// <summary>
    /// Set from the execution parameters on each Execute call and read by GetAnalysisUrl and the
    /// template generator; LoadSettings does not copy it.
    /// </summary>
    public string BaseUrl { get; private set; } = string.Empty;

    /// <summary>
    /// Set to true by GenerateShowDataItems once any selected table has rows; in the shown code
    /// nothing sets it back to false, so the value carries over if the same instance runs again.
    /// </summary>
    private bool ShouldSendEmail { get; set; }

    public string Title { get; set; }

    public string SubTitle { get; set; }

    public string Subject { get; set; }

    /// <summary>
    /// Holds the configured body text until GenerateEmailContent passes it to the template
    /// generator and replaces it with the generated HTML.
    /// </summary>
    public string Body { get; set; }

    public List<Guid> EmailUserIds { get; set; }

    /// <summary>
    /// Created on first use by either attachment builder and only appended to here, so the Excel
    /// and CSV attachments of one run share this list.
    /// </summary>
    public List<EmailAttachment> EmailAttachments { get; set; }

    /// <summary>
    /// Validation failures are recorded as step errors and return early. Failures while building
    /// attachments or content are not caught and propagate to the caller, because only the send
    /// call sits inside the try block.
    /// </summary>
    public async override Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData, string parameterJson)
    {
        var stepResult = new ActionStepExecuteResult(this);

        // An empty or whitespace parameter string stops the step before any deserialization is
        // attempted.
        if (string.IsNullOrWhiteSpace(parameterJson))
        {
            var ex = new ArgumentNullException($"A valid tenant is required to execute action step: {nameof(DataGridEmailActionStep)}");
            stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
            stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            return stepResult;
        }

        // Uses System.Text.Json, so malformed JSON throws JsonException out of this method, while
        // the JSON literal null yields p == null and is handled below.
        var p = JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
        if (p == null)
        {
            var ex = new ArgumentNullException($"ExecutionParameters is null: {nameof(DataGridEmailActionStep)}");
            stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
            stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            return stepResult;
        }

        var tenantInfo = p.TenantInfo;
        if (tenantInfo == null)
        {
            var ex = new ArgumentNullException($"A tenant cannot be null to execute action step: {nameof(DataGridEmailActionStep)}");
            stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
            stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            return stepResult;
        }

        if (string.IsNullOrWhiteSpace(p.BaseUrl))
        {
            var ex = new ArgumentNullException($"BaseUrl cannot be null to execute action step: {nameof(DataGridEmailActionStep)}");
            stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
            stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            return stepResult;
        }
        // Stored before any builder runs, because GetAnalysisUrl and GenerateEmailContent read the
        // property rather than the parameter.
        BaseUrl = p.BaseUrl;

        // A disabled service is recorded as a step error, not just a skipped send.
        if (await ValdetorEmailHelper.IsEmailServiceDisabled(tenantInfo.Id))
        {
            stepResult.Logger.LogRowList.Add(new LogRow { Message = "Email service is disabled.", LogType = LogTypeEnum.Warning });
            stepResult.AddError("Email service is disabled.");
            return stepResult;
        }

        // The culture derived from the tenant's base currency controls formatting of every table
        // that follows, both in attachments and in the grids.
        var tenantCulture = CultureInfoHelper.GetFromCurrencyCode(tenantInfo.BaseCurrencyCode);
        // The Excel builder runs before the CSV builder, so when both options are on, the workbook
        // is the first attachment in the list.
        if (AttachExcelFiles)
        {
            ArgumentNullException.ThrowIfNull(valdetorActionData.NotebookList, nameof(valdetorActionData.NotebookList));
            AddExcelTableToEmailAttachmentIfAny(valdetorActionData.NotebookList, TableSelectors, tenantCulture);
        }

        if (AttachCSVFiles)
        {
            ArgumentNullException.ThrowIfNull(valdetorActionData.NotebookList, nameof(valdetorActionData.NotebookList));
            AddCSVTablesToEmailAttachmentIfAny(valdetorActionData.NotebookList, TableSelectors, tenantCulture);
        }

        // Must run before the ShouldSendEmail and Body checks, because it sets the flag and
        // overwrites Body with the HTML.
        GenerateEmailContent(valdetorActionData, tenantCulture, tenantInfo);

        // Addresses are resolved from the configured user IDs against the action's user list even
        // when the email ends up not being sent.
        var emailAddresses = IActionStepEmail.GetEmailsFromUserIds(valdetorActionData.UserList, EmailUserIds);

        // If no selected table has rows, nothing is sent and the step returns without errors.
        if (!ShouldSendEmail)
        {
            stepResult.Logger.LogRowList.Add(new LogRow { Message = "No data to send. Email not sent." });
            return new ActionStepExecuteResult(this)
            {
                ActionStep = this
            };
        }

        // At this point Body holds the generated HTML, so this check catches an empty result from
        // the template generator.
        if (string.IsNullOrWhiteSpace(Body))
        {
            stepResult.Logger.LogRowList.Add(new LogRow { Message = "No email body. Email not sent." });
            return new ActionStepExecuteResult(this)
            {
                ActionStep = this
            };
        }

        try
        {
            IEmailResponse emailSendResult = await ValdetorEmailHelper.SendEmail(Subject, Body, emailAddresses, EmailAttachments, tenantInfo.Id);
            if (emailSendResult.Success)
            {
                stepResult.Logger.LogRowList.Add(new LogRow { Message = "Email Sent" });
            }
            else
            {
                // A failed send records the service's error message and then, when present, the
                // inner exception's message or else the exception's own, so one failure can add
                // two errors.
                stepResult.AddError(emailSendResult.ErrorMessage);
                string? message = emailSendResult?.Exception?.InnerException?.Message ?? emailSendResult?.Exception?.Message;
                if (!string.IsNullOrWhiteSpace(message))
                {
                    stepResult.AddError(message);
                }
            }
        }
        catch (Exception ex)
        {
            stepResult.Logger.LogRowList.Add(new LogRow { Ex = ex, LogType = LogTypeEnum.Error });
            stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
        }

        // Only the path that reached the send attempt marks the step finished; the early returns
        // above skip this call.
        stepResult.ExecuteFinished();

        return stepResult;
    }

    /// <summary>
    /// Builds the grid list, loads tenant colours when a tenant ID is known, and renders the whole
    /// email through EmailTemplateGenerator; any generator error aborts with
    /// InvalidOperationException carrying the errors serialized as JSON.
    /// </summary>
    private void GenerateEmailContent(
            ValdetorActionData valdetorActionData,
            CultureInfo tenantCulture,
            TenantInfo tenantInfo)
    {
        var showDataItems = GenerateShowDataItems(valdetorActionData, TableSelectors, tenantCulture, tenantInfo);
        Log.Information($"Loaded Show Data Items: {showDataItems.Count}");

        Dictionary<string, string>? applicationColors = null;
        // With a null tenant or Guid.Empty, applicationColors stays null and is passed to the
        // generator as null.
        if (tenantInfo != null && tenantInfo.Id != Guid.Empty)
        {
            var tenantDB = new ValdetorDatabase();
            applicationColors = TenantSettingsHelper.LoadApplicationColorsSetting(tenantInfo.Id);
        }

        var emailGeneratorResult = new EmailTemplateGenerator(
            BaseUrl,
            CyraNexStaticInfo.IsValdetorSass,
            CyraNexStaticInfo.ProductVersion,
            tenantInfo?.DisplayName,
            applicationColors
            ).GenerateShowDataGridsEmail(showDataItems, Title, SubTitle, Subject, Body);
        Log.Information($"EmailTemplateGenerator.GenerateShowDataGridsEmail: {emailGeneratorResult.HasError}");
        if (emailGeneratorResult.Errors != null && emailGeneratorResult.Errors.Any())
        {
            throw new InvalidOperationException(
                $"Couldn't generate a show data grid email. Errors: {JsonSerializer.Serialize(emailGeneratorResult.Errors)}");
        }

        // After this the configured text is gone from the instance, so a SaveSettings call made
        // after a run stores the generated HTML as Body.
        Body = emailGeneratorResult.Html;
    }

    /// <summary>
    /// Collects every selected table into one workbook, one sheet per table, and attaches it under
    /// a file name taken from the subject.
    /// </summary>
    private void AddExcelTableToEmailAttachmentIfAny(List<ValdetorNotebook> notebookList, IEnumerable<DataTableSelector> tableSelectors, CultureInfo cultureInfo)
    {
        var excelDataItems = new List<ExcelExportDataItem>();
        var count = 1;

        EmailAttachments ??= new List<EmailAttachment>();

        foreach (var notebook in notebookList)
        {
            foreach (var block in notebook.Blocks)
            {
                if (block is CalculatorBlock calculatorBlock)
                {
                    var tables = calculatorBlock.OutputData?.Tables;
                    if (tables != null && tables.Any())
                    {
                        var columnSettings = DataTableFormatter.GetBlockColumnDisplaySetttings(block);
                        GridEmailSettings.Parse(calculatorBlock.EmailSettings);

                        // The suffix counter restarts for each block, but the name check below
                        // spans every sheet collected so far, so the loop advances the counter
                        // until it finds a free name.
                        count = 1;
                        foreach (var tableSelector in tableSelectors)
                        {
                            try
                            {
                                if (tableSelector.BlockId == calculatorBlock.BlockId)
                                {
                                    if (tables.Length <= (tableSelector.TableIndex))
                                    {
                                        continue;
                                    }

                                    var table = tables[tableSelector.TableIndex];
                                    if (table == null)
                                    {
                                        continue;
                                    }

                                    var formattedTable = DataTableFormatter.Format(table, cultureInfo, columnSettings);

                                    string countSuffix = string.Empty;
                                    string sheetShortTitle = string.Empty; //Sheet name should not exceed 31 characters in total
                                    string sheetName = string.Empty;
                                    string sheetTitle = string.Empty;

                                    // Example: a 35-character title is cut to its first 28
                                    // characters; a null block title makes the char array null,
                                    // and new string(null) gives an empty string.
                                    sheetShortTitle = new string(block?.Title?.Take(28).ToArray());
                                    sheetName = sheetShortTitle + countSuffix;
                                    sheetTitle = block?.Title ?? "";
                                    //Check if the sheetName already exists and update the sheet name, add a counter
                                    while (excelDataItems.Exists(x => x.SheetName == sheetName))
                                    {
                                        // Example: two blocks titled Sales each supply a table.
                                        // The first sheet is Sales; the second finds Sales taken
                                        // and becomes Sales-1, and a further table of that block
                                        // becomes Sales-2. The title is cut to 28 minus the suffix
                                        // length, so names stay within 28 characters, under the
                                        // 31-character sheet limit.
                                        countSuffix = $"-{count++}";
                                        sheetShortTitle = new string(block?.Title?.Take(28 - countSuffix.Length).ToArray());
                                        sheetName = sheetShortTitle + countSuffix;
                                        // SheetTitle is never shortened, only suffixed, so it
                                        // keeps the full block title plus the same counter.
                                        sheetTitle = block?.Title + countSuffix;
                                    }

                                    // Copies the block's column settings into the exporter's own
                                    // format-settings type; with no block column settings, the
                                    // list is null.
                                    var tableColumnFormatSettings = columnSettings?.DataColumnSettings.Select(x => new Types.Formatters.DataTableColumnFormatSettings()
                                    {
                                        DisplayName = x.DisplayName,
                                        ColumnName = x.ColumnName,
                                        Format = x.Format
                                    }).ToList();

                                    excelDataItems.Add(new ExcelExportDataItem
                                    {
                                        SheetName = sheetName,
                                        SheetTitle = sheetTitle,
                                        Table = formattedTable,
                                        DataColumnSettings = tableColumnFormatSettings
                                    });
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged with the block ID and rethrown, so one failing table
                                // aborts the whole attachment build and, through Execute, the
                                // step.
                                Log.Error(ex, $"Error generating tables for blockId: {block?.BlockId}, GetShowDataList");
                                throw;
                            }
                        }
                    }
                }
            }
        }

        try
        {
            // An empty subject falls back to ShowData, which gives the attachment name
            // ShowData.xlsx.
            var fileName = FileNameHelper.SanitizeFileName(string.IsNullOrWhiteSpace(Subject) ? "ShowData" : Subject);
            // The workbook is written even when no table was collected, and it is attached
            // whenever the writer returns a non-null array.
            var excelBytes = ExcelWriter.WriteMultipleDatatablesToExcelByteArray(excelDataItems, true);
            if (excelBytes != null)
            {
                Log.Information($"Attaching excel file with {excelDataItems.Count} tables to email. ");
                EmailAttachments.Add(new EmailAttachment()
                {
                    Filename = $"{fileName}.xlsx",
                    Data = excelBytes,
                });
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error generating excel email attachments for email, GetShowDataList");
            throw;
        }
    }

    /// <summary>
    /// Gives each selected table its own CSV attachment, named after the block title and a running
    /// table number.
    /// </summary>
    private void AddCSVTablesToEmailAttachmentIfAny(List<ValdetorNotebook> notebookList, IEnumerable<DataTableSelector> tableSelectors, CultureInfo cultureInfo)
    {
        // Keyed by the file name without extension; Dictionary.Add throws on a duplicate key,
        // which is why each name is checked before it is added.
        var excelDataItems = new Dictionary<string, DataTable>();
        var count = 1;

        EmailAttachments ??= new List<EmailAttachment>();

        foreach (var notebook in notebookList)
        {
            foreach (var block in notebook.Blocks)
            {
                if (block is CalculatorBlock calculatorBlock)
                {
                    var tables = calculatorBlock.OutputData?.Tables;
                    if (tables != null && tables.Any())
                    {
                        var columnSettings = DataTableFormatter.GetBlockColumnDisplaySetttings(block);
                        GridEmailSettings.Parse(calculatorBlock.EmailSettings);

                        // Restarting at 1 for each block gives Sales_Table_1 and Sales_Table_2 for
                        // a block titled Sales; a later block with the same title starts at 1,
                        // finds both names taken and lands on Sales_Table_3.
                        count = 1;
                        foreach (var tableSelector in tableSelectors)
                        {
                            try
                            {
                                if (tableSelector.BlockId == calculatorBlock.BlockId)
                                {
                                    if (tables.Length <= (tableSelector.TableIndex))
                                    {
                                        continue;
                                    }

                                    var table = tables[tableSelector.TableIndex];
                                    if (table == null)
                                    {
                                        continue;
                                    }

                                    if (AttachCSVFiles)
                                    {
                                        var formattedTable = DataTableFormatter.Format(table, cultureInfo, columnSettings);
                                        var tableName = $"{block?.Title}_Table_{count++}";
                                        // Keys must be unique. When another block with the same
                                        // title already used a name, the counter moves on until the
                                        // name is free.
                                        while (excelDataItems.ContainsKey(tableName))
                                        {
                                            tableName = $"{block?.Title}_Table_{count++}";
                                        }
                                        excelDataItems.Add(tableName, formattedTable);
                                    }

                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, $"Error generating tables for blockId: {block?.BlockId}, GetShowDataList");
                                throw;
                            }
                        }
                    }
                }
            }
        }

        //CSV file attachments
        foreach (var kv in excelDataItems)
        {
            try
            {
                // Each table becomes a separate file; a null result is skipped, while an exception
                // is logged and rethrown, which stops any remaining files.
                var csvBytes = DataTableHelper.WriteToCsvByteArray(kv.Value);
                if (csvBytes != null)
                {
                    // The dictionary key plus .csv becomes the attachment name, for example
                    // Sales_Table_1.csv.
                    var attachment = new EmailAttachment()
                    {
                        Filename = kv.Key + ".csv",
                        Data = csvBytes,
                    };
                    EmailAttachments.Add(attachment);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error generating csv email attachments for email, GetShowDataList");
                throw;
            }
        }
    }

    /// <summary>
    /// Produces one ShowData grid per matching selector, in notebook, then block, then selector
    /// order. Tables without rows still get a grid but do not enable sending.
    /// </summary>
    private List<ShowData> GenerateShowDataItems(ValdetorActionData valdetorActionData,
        IEnumerable<DataTableSelector> tableSelectors, CultureInfo cultureInfo, TenantInfo tenantInfo)
    {
        var showDataList = new List<ShowData>();

        ArgumentNullException.ThrowIfNull(tenantInfo, nameof(tenantInfo));
        ArgumentNullException.ThrowIfNull(valdetorActionData.NotebookList, nameof(valdetorActionData.NotebookList));

        foreach (var notebook in valdetorActionData.NotebookList)
        {
            foreach (var block in notebook.Blocks)
            {
                if (block is CalculatorBlock calculatorBlock)
                {
                    var tables = calculatorBlock.OutputData?.Tables;
                    if (tables != null && tables.Any())
                    {
                        var columnSettings = DataTableFormatter.GetBlockColumnDisplaySetttings(block);
                        // Parsed once per block; the row and column limits it supplies are
                        // replaced later for every grid.
                        var gridEmailSettings = GridEmailSettings.Parse(calculatorBlock.EmailSettings);

                        foreach (var tableSelector in tableSelectors)
                        {
                            try
                            {
                                if (tableSelector.BlockId == calculatorBlock.BlockId)
                                {
                                    // An index at or past the end is skipped: with two tables,
                                    // index 2 finds no table and yields no grid.
                                    if (tables.Length <= (tableSelector.TableIndex))
                                    {
                                        continue;
                                    }

                                    var table = tables[tableSelector.TableIndex];
                                    if (table == null)
                                    {
                                        continue;
                                    }

                                    // Only a table with rows enables sending; a run whose selected
                                    // tables are all empty builds grids but sends nothing.
                                    if (table.Rows.Count > 0)
                                    {
                                        ShouldSendEmail = true;
                                    }

                                    // Uses the email-specific formatter, while the attachment
                                    // builders use Format.
                                    var formattedTable = DataTableFormatter.FormatEmailTable(table, columnSettings, cultureInfo);
                                    // The link is null when URL generation fails, and the grid is
                                    // still built with it.
                                    var showData = GetShowDataFromDataTable(formattedTable, calculatorBlock.Title,
                                        tenantInfo.DisplayName, GetAnalysisUrl(notebook.NotebookId, tenantInfo), gridEmailSettings);

                                    // Selector limits take precedence over the block's email
                                    // settings; when a selector sets none, the grid shows 5
                                    // columns and 10 rows.
                                    showData.MaxColumnCount = tableSelector.VisibleColumnCount ?? 5;
                                    showData.MaxRowCount = tableSelector.VisibleRowCount ?? 10;

                                    showDataList.Add(showData);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, $"Error generating tables for blockId: {block.BlockId}, GetShowDataList");
                                throw;
                            }
                        }
                    }
                }
            }
        }

        return showDataList;
    }

    /// <summary>
    /// Strips every character the platform rejects in file names; for example, Q1/Q2 becomes Q1Q2,
    /// because the slash is in the invalid set.
    /// </summary>
    private static string CheckFileName(string fileName)
    {
        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
        {
            fileName = fileName.Replace($"{c}", string.Empty);
        }

        return fileName;
    }

    /// <summary>
    /// Builds a short internal link to the notebook's analysis page, with the notebook and tenant
    /// IDs as parameters. Any exception is logged and turned into null, so a failed link never
    /// stops the email.
    /// </summary>
    private string? GetAnalysisUrl(Guid notebookId, TenantInfo tenantInfo)
    {
        try
        {
            var linkParameters = new Dictionary<string, string>()
            {
                {"analysisId", $"{notebookId}" },
                {"tenantId", $"{tenantInfo.Id}" },
            };

            var link = TinyUrlGenerator.GenerateInternalLink(
                    BaseUrl,
                    "analysis",
                    ETinyUrlSourceType.Analyst,
                    linkParameters
                    );
            return link;
        }
        catch (Exception ex)
        {
            Log.Error(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}. An unexpected error occurred while creating an analysis URL");
            return null;
        }
    }

    /// <summary>
    /// Sets the row and column limits from the block's email settings; GenerateShowDataItems
    /// overwrites both straight after this call.
    /// </summary>
    private static ShowData GetShowDataFromDataTable(
        DataTable dataTable,
        string blockTitle,
        string tenantDisplayName,
        string analysisUrl,
        GridEmailSettings gridEmailSettings)
    {
        return new ShowData()
        {
            Title = blockTitle,
            Table = dataTable,
            TenantName = tenantDisplayName,
            Link = analysisUrl,
            MaxRowCount = gridEmailSettings.EmailRowCount,
            MaxColumnCount = gridEmailSettings.EmailColumnCount,
        };
    }

    /// <summary>
    /// Copies only the configuration properties. BaseUrl and EmailAttachments are not taken from
    /// the JSON, and a null deserialization result leaves every property unchanged.
    /// </summary>
    public override void LoadSettings(string jsonText)
    {
        var loaded = JsonConvert.DeserializeObject<DataGridEmailActionStep>(jsonText);

        if (loaded != null)
        {
            Subject = loaded.Subject;
            Body = loaded.Body;
            EmailUserIds = loaded.EmailUserIds;
            TableSelectors = loaded.TableSelectors;
            AttachExcelFiles = loaded.AttachExcelFiles;
            AttachCSVFiles = loaded.AttachCSVFiles;
            Title = loaded.Title;
            SubTitle = loaded.SubTitle;
            Description = loaded.Description;
        }
    }

    /// <summary>
    /// Serializes every public property with Newtonsoft.Json, including run-time ones such as
    /// EmailAttachments and BaseUrl, which LoadSettings later ignores.
    /// </summary>
    public override string SaveSettings()
    {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Returns a fixed literal equal to the class name.
    /// </summary>
    public override string GetActionStepTypeName()
    {
        return "DataGridEmailActionStep";
    }

    public override Type GetActionStepType()
    {
        return typeof(DataGridEmailActionStep);
    }
}
