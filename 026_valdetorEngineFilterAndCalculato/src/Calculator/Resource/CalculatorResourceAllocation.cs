/*
 * Groups case rows by a string category column, totals a numeric work column per category, and
 * spreads that work across a fixed number of resource bins. Calculate first validates the
 * settings: missing attribute names or a Max above NumberOfResources throw, while absent or
 * wrongly typed columns and non-positive counts return an empty table. It then derives the ideal
 * work per resource, builds one work piece per category, splits heavy categories into equal
 * pieces, and places the pieces heaviest first into bins. Placement draws from a Random seeded
 * with 1 that lives as long as the instance. Settings round-trip as JSON through
 * LoadSettingsFromText and SaveSettingsToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Resource
{
    public class CalculatorResourceAllocation : CalculatorBase, ICalculator<CalculatorResourceAllocationOutput>
    {
        public string CategoryAttribute { get; set; }
        public string WorkAttribute { get; set; }
        /// <summary>
        /// Sets both how many bins are created and the divisor for the ideal work per resource;
        /// Calculate returns an empty table when it is zero or negative.
        /// </summary>
        public int NumberOfResources { get; set; } = 10;
        /// <summary>
        /// Lower bound on how many pieces one category is split into; applied after the upper
        /// bound, so it wins if it is the larger.
        /// </summary>
        public int MinResourcesOnOneCategory { get; set; } = 1;
        /// <summary>
        /// Upper bound on pieces per category; Calculate throws when it exceeds NumberOfResources
        /// and returns an empty table when it is not positive.
        /// </summary>
        public int MaxResourcesOnOneCategory { get; set; } = 1;
        /// <summary>
        /// Carried through LoadSettingsFromText together with the other settings.
        /// </summary>
        public WorkBin[] SavedStateBins { get; set; }

        /// <summary>
        /// The fixed seed makes a fresh instance produce the same bin choices for the same input,
        /// but the state carries over between Calculate calls on one instance.
        /// </summary>
        private readonly Random _rand = new Random(1);

        public event CalculateProgressChangedEventHandler ProgressEvent;

        public string ToEnglish(SuperCaseView caseView)
        {
            return null;
        }

        public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
        {
            return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
        }

        public CalculatorResourceAllocationOutput Calculate(SuperCaseView caseView)
        {
            // Missing attribute names are treated as caller errors and throw, whereas a column
            // absent from the case table only yields an empty result.
            if (CategoryAttribute == null)
                throw new ArgumentException("CategoryAttribute == null");

            if (!caseView.CaseTable.HasColumn(CategoryAttribute))
            {
                return ReturnEmptyTable();
            }

            if (WorkAttribute == null)
                throw new ArgumentException("AttributeWeWantToBalance == null");
            if (MaxResourcesOnOneCategory > NumberOfResources)
                throw new ArgumentException("MaxK > NumberOfResources");

            if (!caseView.CaseTable.HasColumn(WorkAttribute))
            {
                return ReturnEmptyTable();
            }

            if (NumberOfResources <= 0)
            {
                return ReturnEmptyTable();
            }

            if (MaxResourcesOnOneCategory <= 0)
            {
                return ReturnEmptyTable();
            }
            // The work column must be Int32, Double or DateTime, and the category column must be
            // String; any other type gives an empty result.
            var column = caseView.CaseTable.GetColumn(WorkAttribute);
            if (column.DataType != TypeEnum.Int32 && column.DataType != TypeEnum.Double &&
                column.DataType != TypeEnum.DateTime && column.DataType != TypeEnum.Double)
            {
                return ReturnEmptyTable();
            }

            if (caseView.CaseTable.GetColumn(CategoryAttribute).DataType != TypeEnum.String)
            {
                return ReturnEmptyTable();
            }


            // Step 1, we total up the work for each group

            double idealWorkPerResource = GetIdealWorkPerResource(caseView);

            // One piece per distinct category string, holding that category's unsplit total.
            var groupArray = GetWorkGroups(caseView);

            // Built from the unsplit totals, so it shows each category's whole work even when the
            // bins hold split pieces.
            var workTable = CreateWorkTable(groupArray);

            var maxGroup = GetMaxWorkForOneGroup(groupArray);

            var splitWorkGroups = CreateWorkGroups(groupArray, idealWorkPerResource);

            // Bins are filled in place, and the same array is used for both tables and for
            // ResourceBins.
            WorkBin[] bins = AssignGroupsToBins(splitWorkGroups, idealWorkPerResource);
            var table = CreateTable("CalculatorResourceAllocation");
            FillTable(idealWorkPerResource, bins, table);
            var tableAdvanced = CreateTable("CalculatorResourceAllocationAdvanced");
            FillAdvancedTable(idealWorkPerResource, bins, tableAdvanced);
            ProgressEvent?.Invoke(100);
            var output = new CalculatorResourceAllocationOutput();
            output.OperatorName = "CalculatorResourceAllocation";
            output.Result = new CalculatorResult(BlockResultTypeEnum.Success);
            // Table order is the per-resource summary, the per-category totals, then the advanced
            // summary.
            output.Tables = new DataTable[] { table, workTable, tableAdvanced };
            output.ResourceBins = bins;
            output.MaxWorkForOneGroup = maxGroup;
            output.IdealWorkPerResource = idealWorkPerResource;
            return output;
        }

        private DataTable CreateWorkTable(WorkPiece[] groupArray)
        {
            var table = new DataTable("Work");
            table.Columns.Add("Category", typeof(string));
            table.Columns.Add("Work", typeof(double));

            // Rows are listed heaviest category first.
            foreach (WorkPiece item in groupArray.OrderByDescending(p => p.Work))
            {
                var newRow = table.NewRow();
                newRow[0] = item.Group;
                newRow[1] = item.Work;
                table.Rows.Add(newRow);
            }

            return table;
        }

        private double GetIdealWorkPerResource(SuperCaseView caseView)
        {
            // Rows with a null work value are skipped and the others are unboxed as double; with
            // no values Sum gives 0.
            var totalWork = caseView.Rows.Where(c => c.GetValue(WorkAttribute) != null).Select(c => (double)c.GetValue(WorkAttribute)).ToArray().Sum();

            // For example, 200 units of work over 10 resources gives 20.
            var idealWorkPerResource = totalWork / NumberOfResources;
            return idealWorkPerResource;
        }

        private WorkPiece[] GetWorkGroups(SuperCaseView caseView)
        {
            // Rows whose category value is null or not a string are left out, and grouping is by
            // the exact string value.
            return caseView.Rows.Select(c => new
            {
                c,
                categoryValue = c.GetValue(CategoryAttribute) as string
            }).Where(a => a.categoryValue != null)
                .GroupBy(a => a.categoryValue, a => a.c)
                .Select(grp => new WorkPiece
                {
                    Group = grp.Key,
                    Work = GetWork(grp.ToArray())
                }).ToArray();
        }

        /// <summary>
        /// The first row holds only the label and the ideal value; each later row is one bin,
        /// ordered by resource name.
        /// </summary>
        private static void FillTable(double idealWorkPerResource, WorkBin[] bins, DataTable table)
        {
            // new Row for ideal PerWork
            var dataRow = table.NewRow();
            dataRow[0] = "Ideal Work Per Resource";
            dataRow[2] = idealWorkPerResource;
            table.Rows.Add(dataRow);

            foreach (var bin in bins.OrderBy(p => p.Resource))
            {
                dataRow = table.NewRow();
                dataRow[0] = bin.Resource;
                dataRow[1] = bin.GetOrderedItemText();
                var actualWork = bin.GetWorkLoad();
                dataRow[2] = actualWork;
                // A load of 25 against an ideal of 20 gives 1.25; this is double division, so an
                // ideal of 0 gives infinity or NaN instead of throwing.
                dataRow[3] = actualWork / idealWorkPerResource;
                table.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// Same layout as FillTable, but column 3 stays empty and the item text comes from
        /// GetAdvancedText.
        /// </summary>
        private static void FillAdvancedTable(double idealWorkPerResource, WorkBin[] bins, DataTable table)
        {
            // new Row for ideal PerWork
            var dataRow = table.NewRow();
            dataRow[0] = "Ideal Work Per Resource";
            dataRow[2] = idealWorkPerResource;
            table.Rows.Add(dataRow);

            foreach (var bin in bins.OrderBy(p => p.Resource))
            {
                dataRow = table.NewRow();
                dataRow[0] = bin.Resource;
                dataRow[1] = bin.GetAdvancedText();
                dataRow[2] = bin.GetWorkLoad();
                table.Rows.Add(dataRow);
            }
        }

        /// <summary>
        /// The empty result from ReturnEmptyTable uses this same four-column schema.
        /// </summary>
        private static DataTable CreateTable(string tableName)
        {
            return new DataTable(tableName)
            {
                Columns =
                {
                    {"Resource", typeof(string)},
                    {"Work Items", typeof(string)},
                    {"Total Work", typeof(double)},
                    {"Compared To Ideal", typeof(double)}
                }
            };
        }

        private WorkBin[] AssignGroupsToBins(WorkPiece[] splitWorkGroups, double idealWorkPerResource)
        {
            var workBins = new List<WorkBin>();

            // Names are padded to two digits, such as Resource01, so that sorting by name keeps
            // their numeric order up to 99 bins.
            for (var i = 0; i < NumberOfResources; i++)
            {
                var bin = new WorkBin
                {
                    Resource = "Resource" + (i + 1).ToString("00"),
                    IdealWork = idealWorkPerResource
                };
                workBins.Add(bin);
            }

            foreach (var item in splitWorkGroups)
            {
                // ToArray copies only the list, and the bins inside it are the same objects, so
                // work added by AssignWork stays on them.
                AssignWork(item, workBins.ToArray());
            }
            return workBins.ToArray();
        }

        private void AssignWork(WorkPiece item, WorkBin[] workBins)
        {
            if (workBins.Length == 0)
                throw new ArgumentException("workBins.Length == 0");
            // A bin qualifies when its GetCapacity exceeds the piece's work and it does not
            // already hold a piece of the same category.
            var availableBins = workBins.Where(p => p.GetCapacity() > item.Work && !p.HasWorkItem(item.Group ?? string.Empty)).ToArray();
            if (availableBins.Length >= 1)
            {
                // When several bins qualify, one is picked at random from the seeded generator.
                var rand = _rand.Next(0, availableBins.Length);
                availableBins[rand].WorkList.Add(item);
                return;
            }
            // If no bin qualifies, the piece goes to the bin with the most capacity that lacks
            // this category, with ties broken by resource name.
            var dataArray = workBins.OrderByDescending(p => p.GetCapacity()).ThenBy(p => p.Resource).ToArray();
            // If every bin already holds this category, the loop ends and the piece is not added
            // to any bin.
            foreach (var bin in dataArray)
            {
                if (!bin.WorkList.Any(p => p.Group == item.Group))
                {
                    bin.WorkList.Add(item);
                    return;
                }
            }
        }

        private WorkPiece[] CreateWorkGroups(WorkPiece[] groupArray, double idealWorkPerResource)
        {
            var workList = new List<WorkPiece>();
            foreach (var item in groupArray)
            {
                // The doubling aims for pieces of about half the ideal or less; with 50 work and
                // an ideal of 20, split is 1 + (int)5.0 = 6, which a Max of 3 cuts to 3 pieces of
                // about 16.67.
                int split = 1 + (int)(2 * item.Work / idealWorkPerResource);

                if (split > MaxResourcesOnOneCategory)
                {
                    split = MaxResourcesOnOneCategory;
                }
                if (split < MinResourcesOnOneCategory)
                {
                    split = MinResourcesOnOneCategory;
                }

                // When there is only one piece, the original object is kept as it is rather than
                // copied with Split set.
                if (split == 1)
                    workList.Add(item);
                else
                    for (var i = 0; i < split; i++)
                    {
                        WorkPiece workGroup = new WorkPiece()
                        {
                            Group = item.Group ?? "",
                            Work = item.Work / split,
                            Split = split
                        };
                        workList.Add(workGroup);
                    }
            }

            // Sorting heaviest first lets AssignWork place the largest pieces while the most
            // capacity is still free.
            var items = workList.OrderByDescending(p => p.Work).ToArray();
            return items;
        }

        /// <summary>
        /// Sums one category's work in the same way as GetIdealWorkPerResource, skipping null
        /// values.
        /// </summary>
        private double GetWork(SuperCaseRow[] superCaseRows) => superCaseRows.Where(c => c.GetValue(WorkAttribute) != null)
            .Select(c => (double)c.GetValue(WorkAttribute))
            .ToArray()
            .Sum();

        /// <summary>
        /// Sets no ResourceBins, MaxWorkForOneGroup or IdealWorkPerResource, so these keep their
        /// defaults.
        /// </summary>
        private CalculatorResourceAllocationOutput ReturnEmptyTable()
        {
            var table = CreateTable("CalculatorResourceAllocation");
            return new CalculatorResourceAllocationOutput("CalculatorResourceAllocation", table);
        }

        public string[] GetValidCategoryAttributes(SuperCaseView caseView)
        {
            // Lists visible String columns, matching the category type that Calculate accepts.
            return caseView.CaseTable.ColumnList.Where(column => column.DataType == TypeEnum.String && !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
        }

        public string[] GetValidWorkAttributes(SuperCaseView caseView)
        {
            return caseView.CaseTable.ColumnList
                .Where(column => (column.DataType == TypeEnum.DateTime || column.DataType == TypeEnum.Int32 ||
                                  column.DataType == TypeEnum.Double || column.DataType == TypeEnum.Double) && !column.Hidden)
                .Select(column => column.ColumnName)
                .ToArray();
        }

        /// <summary>
        /// Returns null when a column is missing, there are no categories, or the ideal is not
        /// positive. Unlike CreateWorkGroups, it does not double the ratio.
        /// </summary>
        public int? GetRecommendedMaxResourcesOnOneCategory(SuperCaseView caseView)
        {
            if (CategoryAttribute == null)
                throw new ArgumentException("CategoryAttribute == null");

            if (!caseView.CaseTable.HasColumn(CategoryAttribute))
            {
                return null;
            }

            if (WorkAttribute == null)
                throw new ArgumentException("AttributeWeWantToBalance == null");

            if (!caseView.CaseTable.HasColumn(WorkAttribute))
            {
                return null;
            }

            if (NumberOfResources <= 0)
            {
                return null;
            }

            var maxGroup = GetMaxWorkForOneGroup(GetWorkGroups(caseView));
            var idealWorkPerResource = GetIdealWorkPerResource(caseView);
            if (maxGroup != null && idealWorkPerResource > 0)
                return 1 + (int)(maxGroup.Work / idealWorkPerResource);
            return null;
        }

        private static WorkPiece GetMaxWorkForOneGroup(WorkPiece[] groupArray)
        {
            return groupArray.OrderByDescending(p => p.Work).FirstOrDefault();
        }

        /// <summary>
        /// method that returns true if the calculator can work on the CaseView. Otherwise this method will return false and set the returnResult to explain why the
        /// calculator did not think it could work on the data passed into the calculator
        /// </summary>
        public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
        {
            return new CalculatorResult(true);
        }

        public void LoadSettingsFromText(string text)
        {
            // Values are read into a temporary instance and then copied, so a null result leaves
            // the current settings unchanged, and the event handlers and random state are kept.
            CalculatorResourceAllocation settings = JsonConvert.DeserializeObject<CalculatorResourceAllocation>(text);

            if (settings != null)
            {
                CategoryAttribute = settings.CategoryAttribute;
                NumberOfResources = settings.NumberOfResources;
                MinResourcesOnOneCategory = settings.MinResourcesOnOneCategory;
                MaxResourcesOnOneCategory = settings.MaxResourcesOnOneCategory;
                WorkAttribute = settings.WorkAttribute;
                SavedStateBins = settings.SavedStateBins;
            }
        }

        public string SaveSettingsToString()
        {
            return ValdetorJson.SerializeObject(this);
        }
    }
}
