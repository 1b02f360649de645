/*
 * Code-behind for a Blazor component that renders one column header of a dataset grid. The header
 * shows the column name and desired value type, its null and error shares, a confidence badge and
 * a colored role bar, and it lets the user change the value type, assign a role, edit the column
 * or ask for anonymization. OnInitialized copies the detected type into the desired type and
 * builds the list of types the view can offer. Each user action is passed to the parent through an
 * EventCallback. Handler failures are caught and shown through MessageService instead of escaping
 * into rendering.
 */
using System.Data;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using valdetor.Blazor.Components.DragDrop;
using valdetor.Engine.IO.Csv;
using valdetor.Engine.Model;
using valdetor.Shared.Enums;
using valdetor.Shared.Services;
using valdetor.Studio.Shared.Pages.Dataset.DataGrid;
using valdetor.Studio.Shared.Resources;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Extensions;

namespace valdetor.Studio.Shared.Pages.Dataset.DataGrid
{
    public partial class DatasetBuilderHeaderTemplate : ComponentBase
    {
        [Inject]
        public required MessageService MessageService { get; set; }

        [Inject]
        public required IStringLocalizer<SharedResources> L { get; set; }

        [Parameter]
        public DataColumn? Column { get; set; }

        [Parameter]
        public EventCallback<DataColumn> OnEditColumn { get; set; }
        [Parameter]
        public EventCallback<ColumnInfo> OnEditColumnInformation { get; set; }

        [Parameter]
        public EventCallback<ValueTuple<bool, string>> OnAnonymizeColumn { get; set; }

        [Parameter]
        public EventCallback<DatasetColumnDefinition> OnColumnTypeSet { get; set; }

        [Parameter]
        public ColumnInfo? ColumnInformation { get; set; }

        /// <summary>
        /// Only HandleAnonymizeColumnConfirmation sets this to true, and only HandleAnonymizeColumn
        /// clears it.
        /// </summary>
        public bool AnonymizedConfirmationVisible { get; private set; }

        /// <summary>
        /// A local toggle that HandleAnonymizeColumn flips on each call. Styling and the
        /// confirmation check read it together with ColumnInformation.Anonymized.
        /// </summary>
        public bool IsAnonymize { get; set; }

        [Parameter]
        public DatasetColumnType ColumnType { get; set; }

        [Parameter]
        public int RowCount { get; set; }

        [Parameter]
        public int Confidence { get; set; }

        [Parameter]
        public bool UsedLlmDetection { get; set; }

        protected override void OnInitialized()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                // This runs once per component instance, so a newly created header always starts
                // with the detected type as the desired type.
                ColumnInformation.DesiredColumnType = ColumnInformation.DetectedColumnType;

                // These five types are always offered. List and Dictionary are added only when the
                // column was detected as that type, so a user can keep such a type but cannot
                // choose it for any other column.
                ColumnTypes = new List<TypeEnum>
                {
                    TypeEnum.Numeric,
                    TypeEnum.DateTime,
                    TypeEnum.String,
                    TypeEnum.BusinessCalendar,
                    TypeEnum.Duration
                };
                if (ColumnInformation.DetectedColumnType == TypeEnum.List)
                    ColumnTypes.Add(TypeEnum.List);
                if (ColumnInformation.DetectedColumnType == TypeEnum.Dictionary)
                    ColumnTypes.Add(TypeEnum.Dictionary);

                // If Column is null, reading Table throws before the null check runs. The catch
                // reports either failure, but DesiredColumnType and ColumnTypes have already been
                // set by then.
                ArgumentNullException.ThrowIfNull(Column!.Table);
            }
            catch (Exception error)
            {
                // Errors are shown rather than rethrown, so the header still renders.
                MessageService.ShowError(error);
            }
        }

        public List<TypeEnum> ColumnTypes { get; private set; } = new List<TypeEnum>();

        /// <summary>
        /// Builds the tooltip one line per field. It returns an empty string when Column is null,
        /// and it adds the type line only when ColumnInformation is set.
        /// </summary>
        private string GetColumnDetails()
        {
            var tooltip = new StringBuilder();
            if (Column != null)
            {
                tooltip.AppendLine($"Name: {Column.ColumnName}"); 
                if (ColumnInformation != null)
                    tooltip.AppendLine($"Type: {ColumnInformation.DesiredColumnType}");
            }

            return tooltip.ToString();
        }

        private string GetAnonymizeClass()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));

                // Green when anonymization is pending locally or already recorded on the column,
                // and faded otherwise.
                if (IsAnonymize || ColumnInformation.Anonymized)
                {
                    return "tw-text-green-500";
                }
                return "tw-opacity-20";
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
            // This is reached only after an error has been reported, for example when
            // ColumnInformation is null.
            return "tw-text-black";
        }

        private void HandleAnonymizeColumnConfirmation()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                switch (ColumnType)
                {
                    // Case id and activity columns cannot be anonymized. The localized message
                    // receives the role as a format argument, and no confirmation opens.
                    case DatasetColumnType.CaseId:
                    case DatasetColumnType.Activity:
                        MessageService.ShowInformation(L["Dataset.ColumnEditor.CannotAnonymize", ColumnType]);
                        break;
                    default:
                        // A column that is already toggled or already anonymized gets no prompt,
                        // so this path does nothing for it.
                        if (!IsAnonymize && !ColumnInformation.Anonymized)
                        {
                            AnonymizedConfirmationVisible = true;
                        }
                        break;
                }
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private async Task HandleAnonymizeColumn()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                // The checks run before the dialog is hidden, so a blank column name reports an
                // error and leaves the confirmation visible.
                ArgumentException.ThrowIfNullOrWhiteSpace(ColumnInformation.ColumnName);

                AnonymizedConfirmationVisible = false;
                // Flipping the toggle means a second call sends false and undoes the first. For
                // example, two calls send (true, name) and then (false, name).
                IsAnonymize = !IsAnonymize;
                await OnAnonymizeColumn.InvokeAsync((IsAnonymize, ColumnInformation.ColumnName));
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private async Task HandleEditColumn()
        {
            await OnEditColumn.InvokeAsync(Column);
        }
        
        private async Task HandleColumnTypeChanged(ChangeEventArgs args)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                // Values that do not parse as a TypeEnum are ignored without any message.
                if (args.Value != null && Enum.TryParse(typeof(TypeEnum), args.Value.ToString(), out Object? result))
                {
                    ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                    // The shared ColumnInformation object is changed in place before the parent is
                    // notified, so the parent receives the already updated instance.
                    ColumnInformation.DesiredColumnType = (TypeEnum)result;
                    await OnEditColumnInformation.InvokeAsync(ColumnInformation);
                }
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private async Task SetColumnType(object columnType)
        {
            try
            {
                ArgumentNullException.ThrowIfNull(Column, nameof(Column));
                // The untyped argument is cast to DatasetColumnType. A value that fails the cast
                // is reported through the catch, and no event is raised.
                await OnColumnTypeSet.InvokeAsync(new DatasetColumnDefinition()
                {
                    ColumnName = Column.ColumnName,
                    ColumnType = (DatasetColumnType)columnType
                });

            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
        }

        private string GetNullPercentage()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                // NullPercent is treated as a fraction, because the P0 format multiplies by 100.
                // For example, 0.004 gives 0.4, which is below 1, so the result is "<1%". A value
                // of 0.256 gives "26%", formatted in the current culture. Zero also shows "<1%".
                var value = ColumnInformation.NullPercent;
                if ((value * 100) < 1)
                    return "<1%";
                return value.ToString("P0"); 
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
            // An empty string is returned only after a failure has been reported.
            return string.Empty;
        }

        private string GetErrorPercentage()
        {
            try
            {
                ArgumentNullException.ThrowIfNull(ColumnInformation, nameof(ColumnInformation));
                // Uses the same rules as the null share. For example, 0.5 gives "50%" and 0.009
                // gives "<1%".
                var value = ColumnInformation.ErrorPercent;
                if ((value * 100) < 1)
                    return "<1%";
                return value.ToString("P0");
            }
            catch (Exception error)
            {
                MessageService.ShowError(error);
            }
            return string.Empty;
        }

        private string GetConfidenceBadgeClass()
        {
            // Confidence is compared as a whole percent: 90 and above is green, 70 to 89 is yellow
            // and below 70 is red. For example, 85 gives yellow.
            if (Confidence >= 90)
                return "tw-text-green-600 tw-text-xs tw-font-medium";
            if (Confidence >= 70)
                return "tw-text-yellow-600 tw-text-xs tw-font-medium";
            return "tw-text-red-600 tw-text-xs tw-font-medium";
        }

        private string GetConfidenceTooltip()
        {
            // Uses the same thresholds as the badge class, so the tooltip text always matches the
            // badge color. Confidence is passed as the format argument.
            if (Confidence >= 90)
                return L["Dataset.Grid.ConfidenceHigh", Confidence];
            if (Confidence >= 70)
                return L["Dataset.Grid.ConfidenceMedium", Confidence];
            return L["Dataset.Grid.ConfidenceLow", Confidence];
        }

        private string GetColumnTypeBarColor()
        {
            // Roles not listed here, including the default, get an empty class and no bar color.
            switch (ColumnType)
            {
                case DatasetColumnType.CaseId:
                    return "tw-bg-blue-500";
                case DatasetColumnType.Activity:
                    return "tw-bg-amber-500";
                case DatasetColumnType.EndTime:
                    return "tw-bg-red-500";
                case DatasetColumnType.StartTime:
                    return "tw-bg-green-500";
                case DatasetColumnType.Resource:
                    return "tw-bg-teal-500";
                case DatasetColumnType.ExpectedOrder:
                    return "tw-bg-purple-500";
                default:
                    return "";
            }
        }

        private string GetColumnTypeLabel()
        {
            // Covers the same six roles as the bar and label colors. A new role needs a case in
            // all three switches to be styled consistently.
            switch (ColumnType)
            {
                case DatasetColumnType.CaseId:
                    return L["Dataset.Grid.ColumnTypeCaseId"];
                case DatasetColumnType.Activity:
                    return L["Dataset.Grid.ColumnTypeActivity"];
                case DatasetColumnType.EndTime:
                    // The end time role uses the plain time label key, while the start time role
                    // has its own key.
                    return L["Dataset.Grid.ColumnTypeTime"];
                case DatasetColumnType.StartTime:
                    return L["Dataset.Grid.ColumnTypeStart"];
                case DatasetColumnType.Resource:
                    return L["Dataset.Grid.ColumnTypeResource"];
                case DatasetColumnType.ExpectedOrder:
                    return L["Dataset.Grid.ColumnTypeOrder"];
                default:
                    return "";
            }
        }

        private string GetColumnTypeLabelColor()
        {
            // Each role uses the 600 shade of the color family its bar uses at 500.
            switch (ColumnType)
            {
                case DatasetColumnType.CaseId:
                    return "tw-text-blue-600";
                case DatasetColumnType.Activity:
                    return "tw-text-amber-600";
                case DatasetColumnType.EndTime:
                    return "tw-text-red-600";
                case DatasetColumnType.StartTime:
                    return "tw-text-green-600";
                case DatasetColumnType.Resource:
                    return "tw-text-teal-600";
                case DatasetColumnType.ExpectedOrder:
                    return "tw-text-purple-600";
                default:
                    return "";
            }
        }
    }
}
