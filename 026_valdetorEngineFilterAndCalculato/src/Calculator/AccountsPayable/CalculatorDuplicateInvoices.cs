using System;
using System.Data;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using valdetor.Engine;
using valdetor.Engine.Calculator;
using valdetor.Engine.Dashboard.Contract;
using valdetor.Engine.Discovery;
using valdetor.Engine.Exceptions;
using valdetor.Engine.FilterAndCalculator.Calculators;
using valdetor.Engine.FilterAndCalculator.Command;
using valdetor.Engine.FilterAndCalculator.CalculatorBase;
using valdetor.Engine.FilterAndCalculator.Configuration;
using valdetor.Engine.FilterAndCalculator.Extension;
using valdetor.Engine.Helpers;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;
using valdetor.Engine.ProcessMap;
using valdetor.SuperLogging;


namespace valdetor.Engine.FilterAndCalculator.Calculator.AccountsPayable;

public class CalculatorDuplicateInvoices : CalculatorBase, ICalculator<CalculatorOutputBase>
{
    public string ToEnglish(SuperCaseView caseView)
    {
        return "Find Duplicate Invoices";
    }

    public ValidationAndSuggestionReturn ValidateAndSuggest(SuperCaseView caseView)
    {
        return new ValidationAndSuggestionReturn(ValidationAndSuggestionResultEnum.NotImplemented);
    }

    public string InvoiceNumberColumnName { get; set; }
    public string VendorColumnName { get; set; }

    public string InvoiceAmountColumnName { get; set; }

    public string InvoiceDateColumnName { get; set; }

    public string DueDateColumnName { get; set; }

    public event CalculateProgressChangedEventHandler ProgressEvent;

    public const string GroupColumnName = "InvDup_GroupName";
    public const string MatchTypeColumnName = "InvDup_MatchType";
    public const string GroupCountColumnName = "InvDup_GroupCount";
    public const string GroupValueColumnName = "InvDup_GroupValue";
    public const string IsNotADuplicateColumnName = "InvDup_NotADuplicate";
    public const string IsResolvedColumnName = "InvDup_IsResolved";
    public const string ResolvedByColumnName = "InvDup_ResolvedBy";
    public const string ResolvedTimeColumnName = "InvDup_ResolvedTime";
    public const string OutcomeColumnName = "InvDup_Outcome";
    public const string CommentsColumnName = "InvDup_Comments";

    public const string MatchExact = "Exact";
    public const string MatchAmountChange = "Invoice Amount Change";
    public const string MatchInvoiceDateChange = "Invoice Date Change";
    public const string MatchInvoiceDueDateChange = "Invoice Due Date Change";

    public CalculatorOutputBase Calculate(SuperCaseView caseView)
    {
	    var output = new CalculatorDuplicateInvoicesOutput();

        var dataTable = CreateTable(caseView);
        FillData(output, dataTable, caseView);

        output.Tables = new DataTable[1];
        output.Tables[0] = dataTable;

        // A failing progress handler is only logged, so the computed output is still returned.
        try
        {
            ProgressEvent?.Invoke(100);
        }
        catch (Exception error)
        {
            Log.Error(error, error.Message ?? "");
        }

        return output;
    }

    private CalculatorDuplicateInvoicesOutput CreateDemoData(SuperCaseView caseView)
    {
	    var output = new CalculatorDuplicateInvoicesOutput();

	    var dataTable = CreateTable(caseView);
	    DemoData(output, dataTable);

	    output.Tables = new DataTable[1];
	    output.Tables[0] = dataTable;

	    return output;
    }

    private void FillData(CalculatorDuplicateInvoicesOutput output, DataTable dataTable, SuperCaseView caseView)
    {
		// Only cases that already carry a group name take part. Grouping is by the value's
		// equality, so cases with the same group string land in one group.
		var groups = caseView.Rows
			.Select(c => new { c, groupName = (object)c.GetValue(GroupColumnName) })
			.Where(a =>  a.groupName != null)
			.GroupBy(a => a.groupName, a => a.c)
			.Select(grp => grp)
			.ToArray();

	    // DateTime.MaxValue stands for "no due date seen yet". It becomes null at the end when no
	    // case had a DateTime due date.
	    DateTime? closestDueDate = DateTime.MaxValue;
	    var value = 0.0;
	    var numberOfCases = 0;

		// The totals cover every case in every group. For example, groups of 2 and 3 cases give
		// NumberOfDuplicates = 5.
		foreach (var group in groups)
	    {
		    var cases = group.ToArray();
		    numberOfCases += cases.Length;
		    // GroupBy never yields an empty group, so First cannot throw here.
		    var firstCase = cases.First();

		    foreach (var myCase in cases)
		    {
			    // Every case's amount is added, not one per group. Missing or unconvertible
			    // amounts are skipped rather than counted as zero.
			    if (InvoiceAmountColumnName != null)
			    {
				    var val = myCase.GetValueConvertedToDouble(InvoiceAmountColumnName);
				    if (val != null)
				    {
					    value += val.Value;
				    }
			    }

			    if (DueDateColumnName != null)
			    {
				    // Only values stored as DateTime count. Strings or other types in the due-date
				    // attribute are ignored.
				    if (myCase.GetValue(DueDateColumnName) is DateTime date)
					    if (date < closestDueDate)
						    closestDueDate = date;
			    }
		    }

			var newRow = dataTable.NewRow();

			// Each output row is copied from the group's first case only. Any column that is null
			// on that case stays DBNull in the row.
			SetRowValue(newRow, GroupColumnName, firstCase);
			SetRowValue(newRow, MatchTypeColumnName, firstCase);
			SetRowValue(newRow, GroupCountColumnName, firstCase);
			SetRowValue(newRow, GroupValueColumnName, firstCase);
			SetRowValue(newRow, IsNotADuplicateColumnName, firstCase);
			SetRowValue(newRow, IsResolvedColumnName, firstCase);
			SetRowValue(newRow, ResolvedByColumnName, firstCase);
			SetRowValue(newRow, ResolvedTimeColumnName, firstCase);

			dataTable.Rows.Add(newRow);
		}

	    output.TotalDuplicateValue = value;
	    output.NumberOfDuplicates = numberOfCases;
	    // Keeps the sentinel from leaking out as a real date.
	    if (closestDueDate != DateTime.MaxValue)
		    output.ClosestDueDate = closestDueDate;
	    else
		    output.ClosestDueDate = null;
	}

    /// <summary>
    /// The same name is used for both the case attribute and the table column, so the output column
    /// names must match the attributes written on the cases.
    /// </summary>
    private void SetRowValue(DataRow newRow, string groupColumnName, SuperCaseRow firstCase)
    {
	    var value = firstCase.GetValue(groupColumnName);
	    if (value != null)
		    newRow[groupColumnName] = value;
    }

    private DataTable CreateTable(SuperCaseView caseView)
    {
	    var dataTable = new DataTable();

	    AddColumn(dataTable, GroupColumnName, typeof(string), "Group Name");
	    AddColumn(dataTable, MatchTypeColumnName, typeof(string), "Match Type");
	    AddColumn(dataTable, GroupCountColumnName, typeof(int), "Case Count");
	    // Group value is stored as float, so large amounts lose precision compared with the double
	    // total.
	    AddColumn(dataTable, GroupValueColumnName, typeof(float), "Group Value");
	    AddColumn(dataTable, IsNotADuplicateColumnName, typeof(bool), "Not Duplicate");
	    AddColumn(dataTable, IsResolvedColumnName, typeof(bool), "Resolved");
	    AddColumn(dataTable, ResolvedByColumnName, typeof(string), "Resolved By");
	    AddColumn(dataTable, ResolvedTimeColumnName, typeof(DateTime), "Resolved Time");

	    return dataTable;
    }

    private static void DemoData(CalculatorDuplicateInvoicesOutput output, DataTable dataTable)
    {
	    // These totals match the rows below: 246 + 3729 = 3975, with two groups.
	    output.TotalDuplicateValue = 3_975;
	    output.NumberOfDuplicates = 2;
	    output.ClosestDueDate = new DateTime(2023, 2, 11);

	    var newRow = dataTable.NewRow();

	    newRow[GroupColumnName] = "Coke_2023-01-12_Inv1233_123";
	    newRow[MatchTypeColumnName] = MatchExact;
	    newRow[GroupCountColumnName] = 2;
	    newRow[GroupValueColumnName] = 246f;
	    newRow[MatchTypeColumnName] = MatchExact;
	    newRow[IsNotADuplicateColumnName] = true;
	    newRow[IsResolvedColumnName] = true;
	    newRow[ResolvedByColumnName] = "Sam";
	    newRow[ResolvedTimeColumnName] = new DateTime(2023, 2, 11);

	    dataTable.Rows.Add(newRow);

	    newRow = dataTable.NewRow();

	    newRow[GroupColumnName] = "Pepsi_2023-01-11_Inv1233_1243";
	    newRow[MatchTypeColumnName] = "Amount Changed";
	    newRow[GroupCountColumnName] = 3;
	    newRow[GroupValueColumnName] = 3729f;
	    newRow[MatchTypeColumnName] = MatchAmountChange;
	    newRow[IsNotADuplicateColumnName] = true;
	    newRow[IsResolvedColumnName] = true;
	    newRow[ResolvedByColumnName] = "Sam";
	    newRow[ResolvedTimeColumnName] = new DateTime(2023, 2, 11);

	    dataTable.Rows.Add(newRow);
    }

    private static void AddColumn(DataTable dataTable, string columnName, Type type, string displayName)
    {
		var newColumn = dataTable.Columns.Add(columnName, type);
		newColumn.Caption = displayName;
    }

	public CalculatorResult IsCaseViewValid(SuperCaseView caseView)
    {
        return new CalculatorResult(BlockResultTypeEnum.Success);
    }

    public void LoadSettingsFromText(string text)
    {
        // The settings are read into a throwaway instance and only the five attribute names are
        // copied. Anything else in the text is ignored.
        var calculator = Newtonsoft.Json.JsonConvert.DeserializeObject<CalculatorDuplicateInvoices>(text);

        // Null text content leaves the current settings unchanged.
        if (calculator != null)
        {
            InvoiceNumberColumnName = calculator.InvoiceNumberColumnName;
            VendorColumnName = calculator.VendorColumnName;
            InvoiceAmountColumnName = calculator.InvoiceAmountColumnName;
            InvoiceDateColumnName = calculator.InvoiceDateColumnName;
            DueDateColumnName = calculator.DueDateColumnName;
		}
    }

    public string SaveSettingsToString()
    {
        // Every public property is serialized, and LoadSettingsFromText reads back only the
        // attribute names.
        return ValdetorJson.SerializeObject(this);
    }


    public static SuperCaseRow[] GetCasesForGroup(string groupName, SuperCaseView caseView)
    {
	    return caseView.Rows.Where(p => p.GetValue(GroupColumnName) == groupName).ToArray();
    }

	/// <summary>
	/// nameOfProperty must be one of the setting property names below. Any other name yields an
	/// empty array.
	/// </summary>
	public static SuperColumn[] GetValidAttributes(
		SuperCaseView caseView, string nameOfProperty)
	{
		switch (nameOfProperty)
		{
			// Invoice number and vendor accept only visible string attributes.
			case "InvoiceNumberColumnName":
			case "VendorColumnName":
				return
					caseView.CaseTable.ColumnList.Where(column =>
						column.DataType == TypeEnum.StringType &&
						column.Hidden == false).ToArray();
			// Amounts may be float or integer attributes, which matches the conversion to double
			// in FillData.
			case "InvoiceAmountColumnName":
				return
					caseView.CaseTable.ColumnList.Where(column =>
						(column.DataType == TypeEnum.FloatType ||
						 column.DataType == TypeEnum.IntegerType) &&
						column.Hidden == false).ToArray();
			// Both date settings accept only visible DateTime attributes. FillData also only reads
			// due dates stored as DateTime.
			case "InvoiceDateColumnName":
			case "DueDateColumnName":
				return
					caseView.CaseTable.ColumnList.Where(column =>
						column.DataType == TypeEnum.DateTimeType &&
						column.Hidden == false).ToArray();
		}

		return Array.Empty<SuperColumn>();
	}
}
