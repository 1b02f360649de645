/*
 * Renders one ShowData table as an email grid. Initialization builds the column header map and the
 * row list from Model.Table, trimmed to the model's column and row limits. The markup then calls
 * IsLinkText and GenerateValue for each cell, and both re-read the same DataRow by column name.
 * Colours come from template overrides or the theme.
 */
using valdetor.Email.TemplateModels;
using Microsoft.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Studio.ApplicationThemeManager;

namespace valdetor.Email.TemplateGenerator.Templates.Data
{
    public partial class EmailShowDataGrid
    {
        [Parameter]
        public ShowData Model { get; set; }

        [Inject]
        public EmailTemplateDetails TemplateDetails { get; set; }

        /// <summary>
        /// Stays null until SetColumnNames finds a table, so markup that reads it must allow for
        /// null when Model or Table is missing.
        /// </summary>
        public List<DataRow> Rows { get; private set; }
        /// <summary>
        /// Maps each DataColumn name to its display header: the Caption, or the name when the
        /// caption is blank.
        /// </summary>
        public Dictionary<string, string> ColumnNames { get; set; } = new Dictionary<string, string>();

        protected override void OnInitialized()
        {
            SetColumnNames();
        }

        private string GetColor(string name)
        {
            if (TemplateDetails?.ApplicationColors != null && TemplateDetails.ApplicationColors.TryGetValue(name, out var color))
            {
                return color;
            }

            return ApplicationTheme.GetHexColorFromName(name);
        }

        private void SetColumnNames()
        {
            if (Model?.Table is not null)
            {
                // The column limit is applied before the case columns are removed, so a removed
                // column still uses up one of the MaxColumnCount slots.
                ColumnNames = Model.Table.Columns.OfType<DataColumn>().Take(Model.MaxColumnCount)
                                   .ToDictionary(x => x.ColumnName, y => string.IsNullOrWhiteSpace(y.Caption) ? y.ColumnName : y.Caption);

                // Dictionary.Remove is case-sensitive here, so each spelling has to be listed, and
                // any other casing stays visible.
                ColumnNames.Remove("CaseRow");
                ColumnNames.Remove("CaseView");
                ColumnNames.Remove("Caserow");
                ColumnNames.Remove("Caseview");
                ColumnNames.Remove("caserow");
                ColumnNames.Remove("caseview");

                // Rows are taken in table order up to MaxRowCount, and they are not filtered.
                Rows = Model.Table.Rows.OfType<DataRow>().Take(Model.MaxRowCount).ToList();
            }
        }

        /// <summary>
        /// Returns true only when the cell holds a string that starts with "http" in any letter
        /// case. A null row, a blank name or any thrown error, such as an unknown column, yields
        /// false.
        /// </summary>
        private bool IsLinkText(DataRow row, string columnName)
        {
            try
            {
                if (row is not null && !string.IsNullOrWhiteSpace(columnName))
                {
                    var cellValue = row.Field<object>(columnName);
                    if (cellValue is string)
                    {
                        var textValue = $"{cellValue}";
                        if (textValue.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private object GenerateValue(DataRow row, string columnName)
        {
            try
            {
                if (row is not null && !string.IsNullOrWhiteSpace(columnName))
                {
                    if (Model?.Table is not null)
                    {
                        // The exact ordinal name match may find nothing, and then col?.Caption is
                        // null, so the result falls back to "Link".
                        var col = Model.Table.Columns.OfType<DataColumn>().FirstOrDefault(x => x.ColumnName == columnName);
                        var cellValue = row.Field<object>(columnName);

                        if (cellValue is string)
                        {
                            var textValue = $"{cellValue}";
                            if (textValue.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                if (string.IsNullOrWhiteSpace(col?.Caption))
                                {
                                    return "Link";
                                }
                                else
                                {
                                    return $"Go To {col.Caption}";
                                }
                            }
                        }

                        return cellValue;
                    }
                }

                // A null row, a blank column name or a missing table all yield an empty string
                // instead of an exception.
                return string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
