/*
 * Turns selected output tables of calculator blocks into HTML tables and posts them together to a
 * Microsoft Teams webhook. Execute checks the execution parameters and keeps the base URL for link
 * building. It then calls GenerateMSTeamsHTMLTables, which gathers ShowData items from the
 * notebooks through GenerateShowDataItems and renders each item with SetColumnNames followed by
 * GenerateHtmlTable. Those two methods share the ColumnNames and Rows properties, so each table
 * must be prepared just before it is rendered. ShouldSendNotification is switched on while
 * gathering tables that have rows, and it decides whether anything is posted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Globalization;
using valdetor.DatabaseRepository.Implementation;
using valdetor.Email.ActionSteps.Helpers;
using valdetor.Engine.Blocks;
using valdetor.Email.TemplateGenerator;
using valdetor.Email.TemplateModels;
using valdetor.Engine.Actions;
using valdetor.Engine.Actions.Models;
using valdetor.Helpers;
using valdetor.Studio.Helpers.TinyUrl;
using valdetor.Studio.Helpers;
using valdetor.SuperLogging;
using valdetor.Teams;
using System.Reflection;
using System.Text;
using System.Net;

namespace valdetor.Email.ActionSteps
{
    public class MSTeamsDataGridActionStep : ActionStepBase
    {
        /// <summary>
        /// Heading passed with the rendered tables to SendTeamsDataTablesAsync.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Webhook URL handed to TeamsNotification; Execute records an error and stops when it is
        /// blank.
        /// </summary>
        public string WebHook { get; set; }

        /// <summary>
        /// Each selector picks one output table of one calculator block by BlockId and TableIndex,
        /// with optional visible column and row limits that default to 5 and 10.
        /// </summary>
        public List<DataTableSelector> TableSelectors { get; set; } = new List<DataTableSelector>();

        /// <summary>
        /// Maps column name to display caption for the table being rendered now; SetColumnNames
        /// rebuilds it for each ShowData item and GenerateHtmlTable reads it.
        /// </summary>
        private Dictionary<string, string> ColumnNames { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// Rows of the table being rendered now, already cut to that item's MaxRowCount.
        /// </summary>
        private List<DataRow> Rows { get; set; } = new List<DataRow>();

        /// <summary>
        /// Copied from the execution parameters in Execute; GetAnalysisUrl builds the View More
        /// links from it, so it stays empty until Execute has run.
        /// </summary>
        public string BaseUrl { get; private set; } = string.Empty;
        /// <summary>
        /// GenerateShowDataItems sets it to true when a selected table has at least one row, and
        /// Execute forces it to false when no HTML table came out.
        /// </summary>
        private bool ShouldSendNotification { get; set; }

        public override async Task<ActionStepExecuteResult> Execute(ValdetorActionData valdetorActionData,
            string parameterJson)
        {
            var stepResult = new ActionStepExecuteResult(this);

            // The single string given to ArgumentNullException here and in the checks below
            // becomes its parameter name, so the recorded message is the framework's
            // value-cannot-be-null text naming that string; InnerException is null, so Message is
            // what gets added.
            if (string.IsNullOrWhiteSpace(parameterJson))
            {
                var ex = new ArgumentNullException(
                    "A valid tenant is required to execute action step: MSTeamsDataGridActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                // Validation failures return here without calling ExecuteFinished.
                return stepResult;
            }

            // Parameters are read with System.Text.Json, while step settings use Newtonsoft.Json;
            // malformed JSON throws from this call outside the try block and reaches the caller,
            // and a JSON null literal is caught by the check below.
            var param = System.Text.Json.JsonSerializer.Deserialize<ExecutionParameters>(parameterJson);
            if (param == null)
            {
                var ex = new ArgumentNullException(
                    $"{nameof(ExecutionParameters)} is null: MSTeamsDataGridActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }

            var tenant = param.TenantInfo;
            if (tenant == null)
            {
                var ex = new ArgumentNullException(
                    "A tenant cannot be null to execute action step: MSTeamsDataGridActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }

            // Every table's View More link is built from this base URL.
            if (string.IsNullOrWhiteSpace(param.BaseUrl))
            {
                var ex = new ArgumentNullException(
                    "BaseUrl cannot be null to execute action step: DataGridEmailActionStep");
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error,
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                return stepResult;
            }

            BaseUrl = param.BaseUrl;

            // Culture taken from the tenant's base currency code and used when formatting table
            // values.
            var tenantCulture = CultureInfoHelper.GetFromCurrencyCode(tenant.BaseCurrencyCode);

            try
            {
                if (string.IsNullOrWhiteSpace(WebHook))
                {
                    var ex = new ArgumentNullException(
                        "A valid webhook url is required to execute action step: MSTeamsDataGridActionStep");
                    stepResult.Logger.LogRowList.Add(new LogRow()
                    {
                        Ex = ex,
                        LogType = LogTypeEnum.Error,
                    });
                    stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
                    return stepResult;
                }

                // Colors stay null when the tenant id is empty; the primary entry, if present,
                // becomes the theme color.
                Dictionary<string, string> colors = null;

                if (tenant != null && tenant.Id != Guid.Empty)
                {
                    new ValdetorDatabase();
                    colors = TenantSettingsHelper.LoadApplicationColorsSetting(tenant.Id);
                }

                // Also sets ShouldSendNotification as a side effect while gathering tables.
                List<string> tables = GenerateMSTeamsHTMLTables(valdetorActionData, tenantCulture, tenant);


                // Clears the flag when every selected table was empty or rendered to nothing, even
                // if rows were found while gathering.
                if (tables.Count < 1)
                {
                    ShouldSendNotification = false;
                }

                var notification = new TeamsNotification(WebHook);

                if (ShouldSendNotification)
                {
                    string themeColor = colors?.GetValueOrDefault("primary");
                    // A false result from the send is recorded as an error, and the step still
                    // finishes normally.
                    if (!await notification.SendTeamsDataTablesAsync(tables, Title, themeColor))
                    {
                        stepResult.AddError("Error sending temas notification.");
                    }
                    else
                    {
                        stepResult.Logger.LogRowList.Add(new LogRow()
                        {
                            Message = "Notification Sent"
                        });
                    }
                }
                else
                {
                    stepResult.Logger.LogRowList.Add(new LogRow()
                    {
                        Message = "Nothing to send."
                    });
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or sending, including ones rethrown from table
                // generation, is logged and recorded as an error instead of propagating.
                stepResult.Logger.LogRowList.Add(new LogRow()
                {
                    Ex = ex,
                    LogType = LogTypeEnum.Error
                });
                stepResult.AddError(ex.InnerException?.Message ?? ex.Message);
            }

            // Reached after both a completed send and a caught exception.
            stepResult.ExecuteFinished();
            return stepResult;
        }
        /// <summary>
        /// Builds one HTML string per ShowData item whose table has rows; items that render to
        /// blank HTML are dropped, so the list can be shorter than the number of matched selectors.
        /// </summary>
        private List<string> GenerateMSTeamsHTMLTables(ValdetorActionData valdetorActiontData, CultureInfo tenantCulture, TenantInfo tenantInfo)
        {
            List<string> tables = new List<string>();

            var showDataItems = GenerateShowDataItems(valdetorActiontData, TableSelectors, tenantCulture, tenantInfo);

            string loadedShowDataItemsMessage = $"Loaded Show Data Items: {showDataItems.Count}";
            Log.Information(loadedShowDataItemsMessage);

            // These colors fall back to the server-wide settings when the tenant has none, unlike
            // the theme color lookup in Execute; with an empty tenant id both stay null.
            Dictionary<string, string> colors = null;

            if (tenantInfo != null && tenantInfo.Id != Guid.Empty)
            {
                new ValdetorDatabase();
                colors = TenantSettingsHelper.LoadApplicationColorsSetting(tenantInfo.Id);

                if (colors == null)
                {
                    colors = ServerSettingsHelper.GetApplicationColorsSetting();
                }
            }

            foreach (var showData in showDataItems)
            {
                try
                {
                    if (showData == null)
                    {
                        continue;
                    }

                    // Must run before GenerateHtmlTable, because it refreshes the ColumnNames and
                    // Rows properties passed in below.
                    SetColumnNames(showData);

                    // Tables without rows are skipped here even though they were matched and
                    // counted.
                    if (showData.Table != null && showData.Table.Rows.Count > 0 && Rows != null)
                    {
                        var table = GenerateHtmlTable(ColumnNames, Rows, showData, colors);
                        if (!string.IsNullOrWhiteSpace(table))
                        {
                            tables.Add(table);
                        }
                    }
                }
                catch
                {
                    throw;
                }

            }

            return tables;
        }

        /// <summary>
        /// True only when the cell holds a string that starts with http in any letter case; a null
        /// row, a blank name, a non-string value or a lookup exception such as a missing column all
        /// give false.
        /// </summary>
        private bool IsLinkText(DataRow row, string columnName)
        {
            try
            {
                if (row != null && !string.IsNullOrWhiteSpace(columnName))
                {
                    var rowField = row.Field<object>(columnName);
                    if (rowField is string)
                    {
                        string link = $"{rowField}";
                        if (link.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Renders one table: an optional title row spanning all headers, a header row of captions,
        /// one row per DataRow, and a footer with a row count and a View More link. Returns an
        /// empty string when headers, rows or the table are missing. Colors, titles, captions, cell
        /// text and link targets are HTML-encoded, and errors are written to standard error and
        /// rethrown.
        /// </summary>
        public string GenerateHtmlTable(Dictionary<string, string> headers, List<DataRow> rows,
            ShowData showData, Dictionary<string, string> colors)
        {
            try
            {
                if (headers == null || headers.Count == 0 || rows == null || showData?.Table == null)
                {
                    return string.Empty;
                }

                // Missing colors encode to null and leave the style values empty.
                string backgroundColor = WebUtility.HtmlEncode(colors?.GetValueOrDefault("background"));
                string textColor = WebUtility.HtmlEncode(colors?.GetValueOrDefault("headertext"));

                var html = new StringBuilder();
                html.AppendLine("<table style='width: 100%; border-collapse: collapse; font-family: Arial, sans-serif;'>");

                if (!string.IsNullOrWhiteSpace(showData.Title))
                {
                    html.AppendLine("<thead>");
                    html.AppendLine($"<tr style='background-color: {backgroundColor}; color: {textColor};'>");
                    html.AppendLine($"<th colspan='{headers.Count}' style='padding: 10px; text-align: center; font-weight: bold; font-size: 16px; overflow: hidden; text-overflow: ellipsis;'>{WebUtility.HtmlEncode(showData.Title)}</th>");
                    html.AppendLine("</tr>");
                }

                html.AppendLine("<tr>");
                foreach (var header in headers)
                {
                    html.AppendLine($"<th style='padding: 8px;  white-space: nowrap; text-align: left; overflow: hidden; text-overflow: ellipsis;'>{WebUtility.HtmlEncode(header.Value)}</th>");
                }
                html.AppendLine("</tr>");
                html.AppendLine("</thead>");

                html.AppendLine("<tbody>");
                foreach (var row in rows)
                {
                    html.AppendLine("<tr>");
                    foreach (var header in headers)
                    {
                        // Cells are written only for header keys present in the row's table, so a
                        // missing column shortens that row instead of adding a blank cell.
                        if (row.Table.Columns.Contains(header.Key))
                        {
                            if (IsLinkText(row, header.Key)) // if text is an http link
                            {
                                // The raw value, encoded, goes in href and the label comes from
                                // GetRowValue, for example Go To Website for a column captioned
                                // Website.
                                html.AppendLine($"<td style='padding: 8px;  white-space: normal; overflow: hidden; text-overflow: ellipsis;'><a href='{WebUtility.HtmlEncode($"{row.Field<object>(header.Key)}")}'>{WebUtility.HtmlEncode(GetRowValue(row, header.Key, showData.Table))}</a></td>");
                            }
                            else
                            {
                                html.AppendLine($"<td style='padding: 8px;  white-space: normal; overflow: hidden; text-overflow: ellipsis;'>{WebUtility.HtmlEncode(GetRowValue(row, header.Key, showData.Table))}</td>");
                            }
                        }
                    }
                    html.AppendLine("</tr>");
                }
                html.AppendLine("</tbody>");

                if (showData.Table != null)
                {
                    html.AppendLine("<tfoot>");
                    html.AppendLine($"<tr><td colspan='{headers.Count}' style='padding: 8px; text-align: center;'>&nbsp;</td></tr>");
                    // Example: MaxRowCount 10 with 25 rows gives Showing 10 of 25 rows; with 4
                    // rows it gives Showing 4 of 4 rows.
                    html.AppendLine($"<tr><td colspan='{headers.Count}' style='padding: 8px; text-align: center; font-size: 14px;'>Showing {Math.Min(showData.MaxRowCount, showData.Table.Rows.Count)} of {showData.Table.Rows.Count} rows</td></tr>");
                    // Link comes from GetAnalysisUrl and is null when that failed, which encodes
                    // to an empty href.
                    html.AppendLine($"<tr><td colspan='{headers.Count}' style='padding: 8px; text-align: center; font-weight: bold;'><a href='{WebUtility.HtmlEncode(showData.Link)}' style='text-decoration: none;'>View More</a></td></tr>");
                    html.AppendLine($"<tr><td colspan='{headers.Count}' style='padding: 8px; text-align: center;'>&nbsp;</td></tr>");
                    html.AppendLine("</tfoot>");
                }

                html.AppendLine("</table>");

                return html.ToString();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error generating HTML table: " + ex.Message);

                throw;
            }

        }

        /// <summary>
        /// Collects one ShowData for every selector that names a calculator block found in the
        /// notebooks and a table index inside that block's output. Returns an empty list when
        /// NotebookList is null, and otherwise throws when the tenant is null. A BlockId found in
        /// several notebooks yields one item per match, and repeated selectors yield repeated
        /// items.
        /// </summary>
        private List<ShowData> GenerateShowDataItems(ValdetorActionData valdetorActionData,
            IEnumerable<DataTableSelector> tableSelectors, CultureInfo cultureInfo, TenantInfo tenantInfo)
        {
            var showDataItems = new List<ShowData>();

            if (valdetorActionData.NotebookList == null)
            {
                return showDataItems;
            }

            ArgumentNullException.ThrowIfNull(tenantInfo, nameof(tenantInfo));

            foreach (var notebook in valdetorActionData.NotebookList)
            {
                foreach (var block in notebook.Blocks)
                {
                    if (block is not CalculatorBlock calculatorBlock)
                    {
                        continue;
                    }

                    var dataTableList = calculatorBlock.OutputData?.Tables;
                    if (dataTableList == null || !dataTableList.Any())
                    {
                        continue;
                    }

                    // Column display settings come from the block itself and drive the formatting
                    // below.
                    var columnDisplaySettings = DataTableFormatter.GetBlockColumnDisplaySetttings(block);

                    var gridEmailSettings = GridEmailSettings.Parse(calculatorBlock.EmailSettings);

                    foreach (var selector in tableSelectors)
                    {
                        try
                        {
                            if (selector.BlockId == calculatorBlock.BlockId)
                            {
                                // Indexes past the end of the output tables are skipped without
                                // logging.
                                if (dataTableList.Length <= selector.TableIndex)
                                {
                                    continue;
                                }

                                DataTable dataTable = dataTableList[selector.TableIndex];
                                if (dataTable == null)
                                {
                                    continue;
                                }
                                
                                // Only selected tables with rows switch the flag on; nothing here
                                // switches it off.
                                if (dataTable.Rows.Count > 0)
                                {
                                    ShouldSendNotification = true;
                                }

                                var formattedDataTable =
                                    DataTableFormatter.FormatEmailTable(dataTable, columnDisplaySettings,
                                        cultureInfo);

                                var showData = GetShowDataFromDataTable(formattedDataTable, calculatorBlock.Title,
                                    tenantInfo.DisplayName, GetAnalysisUrl(notebook.NotebookId, tenantInfo),
                                    gridEmailSettings);

                                // Selector limits, or 5 columns and 10 rows, always replace the
                                // counts that GetShowDataFromDataTable took from the block's email
                                // settings.
                                showData.MaxColumnCount = selector.VisibleColumnCount ?? 5;
                                showData.MaxRowCount = selector.VisibleRowCount ?? 10;

                                showDataItems.Add(showData);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures are logged with the block id and rethrown, which ends the
                            // whole collection.
                            string error = $"Error generating tables for blockId: {block.BlockId}, GetShowDataList";
                            Log.Error(ex, error);
                            throw;
                        }
                    }
                }
            }

            return showDataItems;
        }
        /// <summary>
        /// Copies the block's email row and column counts as limits; GenerateShowDataItems
        /// overwrites both afterwards.
        /// </summary>
        private static ShowData GetShowDataFromDataTable(DataTable dataTable, string blockTitle,
            string tenantDisplayName, string analysisUrl, GridEmailSettings gridEmailSettings)
        {
            return new ShowData()
            {
                Title = blockTitle,
                Table = dataTable,
                TenantName = tenantDisplayName,
                Link = analysisUrl,
                MaxRowCount = gridEmailSettings.EmailRowCount,
                MaxColumnCount = gridEmailSettings.EmailColumnCount
            };
        }

        /// <summary>
        /// Builds ColumnNames from the first MaxColumnCount columns, using the caption or, when it
        /// is blank, the column name, then removes the case row and case view columns. Removal
        /// happens after Take, so such a column still uses up a slot: with a limit of 5 and columns
        /// A, CaseRow, B, C, D, E the headers are A, B, C, D. Rows keeps the first MaxRowCount
        /// rows, and a null table leaves both properties as they were.
        /// </summary>
        private void SetColumnNames(ShowData showData)
        {
            if (showData?.Table != null)
            {
                ColumnNames = showData.Table.Columns.Cast<DataColumn>().Select(col =>
                    new { col, caption = string.IsNullOrWhiteSpace(col.Caption) ? col.ColumnName : col.Caption }).Select(n => new
                        { n.col.ColumnName, Caption = n.caption }).Take(showData.MaxColumnCount)
                    .ToDictionary(x => x.ColumnName, x => x.Caption);

                // Dictionary keys compare with case, so each spelling is removed separately and
                // any other spelling stays.
                ColumnNames.Remove("CaseRow");
                ColumnNames.Remove("CaseView");
                ColumnNames.Remove("Caserow");
                ColumnNames.Remove("Caseview");
                ColumnNames.Remove("caserow");
                ColumnNames.Remove("caseview");

                Rows = showData.Table.Rows.OfType<DataRow>().Take(showData.MaxRowCount).ToList();
            }
        }

        /// <summary>
        /// Returns the display text for a cell: a link label for http strings, otherwise the value
        /// as text cut to 40 characters, and an empty string for a null row, a blank column name or
        /// any exception.
        /// </summary>
        private string GetRowValue(DataRow row, string columnName, DataTable table)
        {
            try
            {
                if (row != null && !string.IsNullOrWhiteSpace(columnName))
                {
                    var col = table.Columns.OfType<DataColumn>().FirstOrDefault(x => x.ColumnName == columnName);

                    var rowField = row.Field<object>(columnName);
                    if (rowField is string)
                    {
                        string link = $"{rowField}";
                        if (link.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrWhiteSpace(col?.Caption))
                            {
                                // Also used when the column was not found, since col is then null.
                                return "Link";
                            }
                            return $"Go To {col.Caption}";
                        }
                    }

                    // A null value concatenates to an empty string.
                    return TruncateString(rowField + "");
                }

                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Cuts text longer than maxLength to its first maxLength characters with no marker; null
        /// and empty input come back unchanged. Example: a 45-character value becomes its first 40
        /// characters.
        /// </summary>
        public static string TruncateString(string input, int maxLength = 40)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            if(input.Length > maxLength)
            {
                return input.Substring(0, maxLength);
            }

            return input;
        }

        /// <summary>
        /// Builds a short internal link to the analysis from BaseUrl, the notebook id and the
        /// tenant id; on any error it logs and returns null.
        /// </summary>
        private string GetAnalysisUrl(Guid notebookId, TenantInfo tenantInfo)
        {
            try
            {
                var values = new Dictionary<string, string>()
                {
                    { "analysisId", $"{notebookId}" },
                    { "tenantId", $"{tenantInfo.Id}" }
                };
                return TinyUrlGenerator.GenerateInternalLink(this.BaseUrl, "analysis",
                    ETinyUrlSourceType.DataGridEmail, values);
            }
            catch (Exception ex)
            {
                Log.Error(ex, $"{GetType().Name}::{MethodBase.GetCurrentMethod()}. An unexpected error occurred while creating an analysis URL");
                return null;
            }
            
        }

        public override Type GetActionStepType()
        {
            return typeof(MSTeamsDataGridActionStep);
        }


        public override string GetActionStepTypeName()
        {
            return "MSTeamsDataGridActionStep";
        }

        /// <summary>
        /// Copies only Title, WebHook and TableSelectors from the JSON; a null result leaves the
        /// current settings unchanged, and BaseUrl and the rendering state are set during Execute.
        /// </summary>
        public override void LoadSettings(string jsonText)
        {
            var step = JsonConvert.DeserializeObject<MSTeamsDataGridActionStep>(jsonText);

            if (step != null)
            {
                Title = step.Title;
                WebHook = step.WebHook;
                TableSelectors = step.TableSelectors;
            }
        }

        /// <summary>
        /// Newtonsoft serializes the public properties, so the JSON includes BaseUrl, which
        /// LoadSettings does not read back.
        /// </summary>
        public override string SaveSettings()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
