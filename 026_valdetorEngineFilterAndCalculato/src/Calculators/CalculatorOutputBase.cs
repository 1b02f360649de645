using Microsoft.CSharp.RuntimeBinder;
using valdetor.Engine.Helpers;
using valdetor.Engine.Helpers.LLM;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Python;
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
	/// <summary>
	/// Holds one calculator's output: a status result, an optional single value, optional tables
	/// and the kept and removed case views.
	/// </summary>
	public class CalculatorOutputBase
	{
        /// <summary>
        /// A constructor that uses the default values
        /// </summary>
		public CalculatorOutputBase()
        {
            // Every output starts as Success so that warnings and errors can be added to it later.
            this.Result = new CalculatorResult(BlockResultTypeEnum.Success);
        }

        /// <summary>
        /// Creates an instance of the Calculator Block that includes an operatorName and output result
        /// </summary>
        /// <param name="operatorName"></param>
        /// <param name="result"></param>
		public CalculatorOutputBase(string operatorName, CalculatorResult result)
        {
            OperatorName = operatorName;
            Result = result;
        }

        public CalculatorOutputBase(string operatorName) : this()
        {
            OperatorName = operatorName;
        }

        /// <summary>
        /// An output that is one value, for the single-value calculators.
        /// </summary>
        public CalculatorOutputBase(string operatorName, object? singleValue) : this(operatorName, singleValue, null)
        {
        }

        public CalculatorOutputBase(string operatorName, object? singleValue, DataTable? table)
        {
            // This overload always starts at Success; a null table leaves Tables null, so
            // TableCount reports zero.
            this.Result = new CalculatorResult(BlockResultTypeEnum.Success);
            OperatorName = operatorName;
            this.SingleValue = singleValue;
            if (table != null)
            {
                Tables = new DataTable[1];
                Tables[0] = table;
            }
        }

        /// <summary>
        /// Stores the name of the operator that is used to create the results of this block.  This is used for debugging purposes only.
        /// </summary>
		public string OperatorName { get; set; }

        /// <summary>
        /// Stores the object value (like isTrue) of the calculation
        /// The object can be the return from any calculation
        /// </summary>
        public dynamic? SingleValue { get; set; }

        /// <summary>
        /// Set to true if this calculator contains a single value
        /// </summary>
        /// <returns></returns>
        public bool HasSingleValue()
        {
            // A value of zero or false still counts as present; only null means there is no single
            // value.
            if (SingleValue != null)
                return true;

            return false;
        }

        /// <summary>
        /// Set to true if this calculator contains a single table
        /// </summary>
        /// <returns></returns>
        public bool HasSingleTable()
        {
            // True only for exactly one table; null or two or more tables give false.
            return Tables?.Length == 1;
        }

        /// <summary>
        /// A collection of DataTables that are the result of this calculator
        /// </summary>
        /// <value></value>
		public DataTable[] Tables { get; set; }

        /// <summary>
        /// The total number of DataTables stored in the Tables property
        /// </summary>
        /// <value></value>
        public int TableCount 
        {
            get
            {
                if (Tables == null)
                    return 0;

                return Tables.Length;
            }        
        }

        /// <summary>
        /// Returns the first DataTable in the Calculator's Table array
        /// </summary>
        /// <returns></returns>
        public DataTable GetFirstTable()
        {
            // Null and empty are reported as different exceptions so a caller can tell an unset
            // array from an empty one.
            if (Tables == null)
                throw new ArgumentNullException(nameof(Tables));
            if (Tables.Length == 0)
                throw new ArgumentException("Length of " + nameof(Tables) + " is zero");

            return Tables[0];
        }

        /// <summary>
        /// Returns the indexed DataTable in the Calculator's Table array
        /// </summary>
        /// <returns></returns>
        public DataTable GetTable(int index)
        {
            if (Tables == null)
                throw new ArgumentNullException(nameof(Tables));
            if (Tables.Length == 0)
                throw new ArgumentException("Length of " + nameof(Tables) + " is zero");
            // Only the upper bound is checked; a negative index falls through to the array's own
            // IndexOutOfRangeException.
            if (index >= Tables.Length)
                throw new ArgumentException($"index({index}) >= {nameof(Tables)}.Length({Tables.Length})");

            return Tables[index];
        }

        /// <summary>
        /// The result status and messages of the calculator
        /// </summary>
		public CalculatorResult Result { get; set; }

        /// <summary>
        /// Contains the removed case view.  A removed case view is one that in the opposite of the returned case view.
        /// </summary>
        /// <value></value>
		public SuperCaseView RemovedCaseView { get; set; }

        /// <summary>
        /// Contains the return case view.  This is that case view that is within the event log that has been filter.
        /// </summary>
        /// <value></value>
        public SuperCaseView OutputCaseView { get; set; }

        /// <summary>
        /// Saves the output of the calculator into the given directory
        /// </summary>
        /// <param name="directory"></param>
        public virtual string[] SaveCalculatorPackage(string directory)
        {
            var results = new List<string>();

            // Files are named Table0.csv, Table1.csv and so on by array position, so reordering
            // Tables renames the saved files.
            if (Tables != null)
            {
                for (int i = 0; i < Tables.Length; i++)
                {
                    var table = GetTable(i);
                    var csvPath = Path.Combine(directory, $"Table{i}.csv");

                    TableIOHelper.WriteToCsvWithSchema(table, csvPath);
                    results.Add(csvPath);
                }
            }

            if (HasSingleValue())
            {
                var valuePath = Path.Combine(directory, "Value.txt");
                // The value is written through string interpolation, so the file holds its
                // ToString form and not its type.
                File.WriteAllText(valuePath, $"{SingleValue}");
                results.Add(valuePath);
            }

            return results.ToArray();
        }

        public string? ChatText { get; set; }

        public virtual string GenerateChatText()
        {
			// A preset ChatText always wins, and the value and tables are then never read.
			if (ChatText != null)
				return ChatText;

            var sb = new StringBuilder();

            if (HasSingleValue())
            {
                sb.AppendLine($"Value = {SingleValue}");
            }

            if (Tables != null)
            {
                for (int i = 0; i < Tables.Length; i++)
                {
                    var table = GetTable(i);

                    // Empty tables are skipped so they add no blank JSON to the text.
                    if (table.Rows.Count > 0)
                    {
                        sb.AppendLine(LlmDataTableHelper.CreateJsonFromTable(table));
                    }
                }
            }

            return sb.ToString();
        }
    }
}
