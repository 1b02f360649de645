/*
 * Describes the columns of the case table: the columns stored by the base table plus a set of
 * calculated per-case columns registered in the constructor. A lookup by name tries the base table
 * first and then a dictionary of calculated columns. ColumnList, and HasColumn and GetUrlColumns
 * which use it, list the stored columns followed by the calculated ones. SaveToStream and
 * LoadFromStream write and read a format number and the case ID column name around the base
 * table's serialization, and they must use the same order. AddColumnLater reuses a matching column
 * the log already has, or else creates one with case source.
 */
using valdetor.Engine.Types;
using valdetor.SuperLogging;
using valdetor.SuperWriter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// The columns available in a SuperCaseTable
    /// </summary>
    public sealed class SuperCaseTable : SuperTable
    {
        public string CaseIdColumnName { get; set; }//this tells which of the columns from _columnList is assigned to the Case ID dimension
        public override ReadOnlyCollection<SuperColumn> ColumnList
        {
            // Builds a new list on every call, so each access allocates and callers get a
            // snapshot. The list is sized to both counts, SetCount makes those slots addressable,
            // and the two backing lists are copied in as spans. Example: with 5 stored and 3
            // calculated columns, capacity is 8, the stored columns fill indexes 0–4 and the
            // calculated columns fill 5–7.
            get
            {
                int capacity = _columnList.Count + _calculatedColumnList.Count;
                List<SuperColumn> columns = new List<SuperColumn>(capacity);
                System.Runtime.InteropServices.CollectionsMarshal.SetCount(columns, capacity);
                Span<SuperColumn> destination = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(columns);
                int offset = 0;

                Span<SuperColumn> storedColumns = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(_columnList);
                storedColumns.CopyTo(destination.Slice(offset, storedColumns.Length));
                offset += storedColumns.Length;

                Span<SuperColumn> calculatedColumns = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(_calculatedColumnList);
                calculatedColumns.CopyTo(destination.Slice(offset, calculatedColumns.Length));
                offset += calculatedColumns.Length;

                // The read-only wrapper covers the new copy, so later changes to the backing lists
                // do not show up in a collection that was already returned.
                return new ReadOnlyCollection<SuperColumn>(columns);
            }
        }

        public override bool HasColumn(string columnName)
        {
            // Null, empty or all-whitespace names are rejected at once. Otherwise the match is an
            // exact, case-sensitive comparison over stored and calculated columns alike, so
            // "~calc~casestart" does not match "~calc~CaseStart".
            if (string.IsNullOrWhiteSpace(columnName))
                return false;

            return ColumnList.Any(c => c.ColumnName == columnName);
        }

        public override SuperColumn GetColumn(string columnName)
        {
            // Only the base-class lookup runs on this path, not this class's override, so the
            // calculated-column dictionary is not searched here. A missing name is logged and
            // thrown as ArgumentException, then logged again by the catch block before it is
            // rethrown unchanged.
            try
            {
                var column = base.GetColumnOrNull(columnName);
                if (column != null)
                    return column;
                var errorMessage = "The case column name: " + columnName + " couldn't be found";
                valdetor.SuperLogging.Log.Error(errorMessage);
                throw new ArgumentException(errorMessage);
            }
            catch (Exception ex)
            {
                valdetor.SuperLogging.Log.Error(ex, "Error looking for the column named: " + columnName);
                throw;
            }
        }
        public override SuperColumn GetColumnOrNull(string columnName)
        {
            // Null or empty names return null at once, but whitespace names are passed on. A
            // stored column wins over a calculated one with the same name, because the base lookup
            // runs first.
            if (String.IsNullOrEmpty(columnName))
                return null;

            var column = base.GetColumnOrNull(columnName);
            if (column != null)
                return column;
            if (this._calculatedColumnLookup.TryGetValue(columnName, out column))
                return column;
            return null;
        }

        public override SuperColumn GetColumnOrNullByDisplayName(string displayName)
        {
            // The fallback dictionary is keyed by column name, so a calculated column is found
            // here only when its column name, such as "~calc~CaseStart", is passed, not its
            // display name "Case Start".
            if (String.IsNullOrEmpty(displayName))
                return null;
            var column = base.GetColumnOrNullByDisplayName(displayName);
            if (column != null)
                return column;
            if (this._calculatedColumnLookup.TryGetValue(displayName, out column))
                return column;
            return null;
        }

        /// <summary>
        /// Maps each calculated column's name to the column using case-sensitive invariant-culture
        /// comparison; it is filled once, at the end of the constructor, from
        /// _calculatedColumnList.
        /// </summary>
        readonly Dictionary<string, SuperColumn> _calculatedColumnLookup;
        /// <summary>
        /// Calculated columns in the order they were registered; ColumnList appends them after the
        /// stored columns in this order.
        /// </summary>
        readonly List<SuperColumn> _calculatedColumnList;

        public SuperCaseTable(SuperLog log) : base(log)
        {
            this._calculatedColumnList = new List<SuperColumn>();
            // Both collections must exist before the AddCalculatedColumn calls below, which
            // receive the list.
            this._calculatedColumnLookup = new Dictionary<string, SuperColumn>( StringComparer.InvariantCulture ); 
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStart", "Case Start", TypeEnum.DateTime, "Time of the first activity in the case", SourceEnum.Case, DisplayFormatEnum.DateAndTime);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStartYear", "Case Start Year", TypeEnum.Int32, "Year of the first activity in the case", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseEnd", "Case End", TypeEnum.DateTime, "Time of the last activity in the case", SourceEnum.Case, DisplayFormatEnum.DateAndTime);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseDuration", "Case Duration", TypeEnum.TimeSpan, "Duration between the first and the last activity in the case", SourceEnum.Case, DisplayFormatEnum.TimeSpan);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~NumberOfActivities", "Number of Events", TypeEnum.Int32, "Number of activities in the case", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~NumberOfDistinctActivities", "Number of Activities", TypeEnum.Int32, @"Number of distinct activities in the case (repeated activities are not counted)", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ActivitiesUsed", "Activities Used", TypeEnum.String, "Alphabetically sorted list of activities in the case.", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~NumberOfResources", "Number of Resources", TypeEnum.Int32, @"Number of resources in the case. (Note: only when resource information is available)", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~FirstResource", "First Resource", TypeEnum.String, "First resource active in the case", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~LastResource", "Last Resource", TypeEnum.String, "Last resource active in the case", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStartMonth", "Case Start Month", TypeEnum.String, "Case Start Month", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStartMonthNumber", "Case Start Month Number", TypeEnum.Int32, "Case Start Month Number", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStartDayNumber", "Case Start Day", TypeEnum.Int32, "Case Start Day", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseStartQuarter", "Case Start Quarter", TypeEnum.String, "Case Start Quarter", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~CaseWithRepetition", "Case With Repetition", TypeEnum.Boolean, "Case With Repetition", SourceEnum.Case, DisplayFormatEnum.YesNo);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~StartActivity", "Case Start Activity", TypeEnum.String, "The first activity in the case", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~EndActivity", "Case End Activity", TypeEnum.String, "The last activity in the case", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~Variant", "Variant", TypeEnum.String, "Variant with full activity names", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~VariantName", "Variant Name", TypeEnum.String, @"Variant name specified by user", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~VariantGroupName", "Variant GroupName", TypeEnum.String, @"Variant group name specified by user", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~VariantDeviationNote", "Variant Deviation Note", TypeEnum.String, @"Deviation note explaining why this variant is non-conformant", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~VariantColapsed", "Variant Colapsed", TypeEnum.String, "Variant with full activity names, repeats removed", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~VariantRLE", "Variant RLE", TypeEnum.String, "Run-length encoded variant limited to 50 segments", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ConformanceIssue", "Conformance Issue", TypeEnum.Boolean, "Is this a conformance issue", SourceEnum.Case, DisplayFormatEnum.YesNo);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ConformanceIssueCount", "Conformance Issue Count", TypeEnum.Int32, "Count of conformance issues", SourceEnum.Case, DisplayFormatEnum.Number);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ConformanceIssueSeverity", "ConformanceIssueSeverity", TypeEnum.String, @"Max severity of the conformance issues for the case", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ConformanceVariant", "ConformanceVariance", TypeEnum.String, "Shows all the conformance issues as a DNA string", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~ConformanceVariantGroup", "ConformanceVarianceGroup", TypeEnum.String, "Shows all the conformance issues as a group DNA string", SourceEnum.Case, DisplayFormatEnum.Text);
            this.AddCalculatedColumn(this._calculatedColumnList, "~calc~LongDuration", "Long Duration", TypeEnum.Boolean, "Is this case duration above average plus 1 stdev", SourceEnum.Case, DisplayFormatEnum.YesNo);

            // The lookup is built only after all registrations. A null name throws
            // ArgumentNullException, and a duplicate name makes Dictionary.Add throw
            // ArgumentException, so the constructor fails instead of letting one column hide
            // another.
            foreach (var column in this._calculatedColumnList)
            {
                ArgumentNullException.ThrowIfNull(column.ColumnName, "column.ColumnName");
                this._calculatedColumnLookup.Add(column.ColumnName, column);
            }
        }

        public void SaveToStream(Stream stream)
        {
            // Writes the format number 1 and the case ID column name ahead of the base table's
            // data on the same stream; LoadFromStream reads them back in exactly this order.
            var writer = new SuperBinaryWriter(stream);
            writer.Write(1);
            writer.Write(this.CaseIdColumnName);
            base.SaveToStream(stream);
        }

        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);
            // Reads the int written first by SaveToStream and then the case ID column name, which
            // leaves the stream at the start of the base table's data.
            var Version = reader.ReadInt32();
            this.CaseIdColumnName = reader.ReadString();
            base.LoadFromStream(stream);
        }

        public SuperColumn AddColumnLater(string columnName, TypeEnum dataType, bool hidden, SuperColumnType columnType,
            string[] derivedColumnNames, string[] derivedActivityNames, string displayName, DisplayFormatEnum displayFormat)
        {
            // If the log already has a column with this name, that column is returned only when it
            // has case source and the same data type; any mismatch throws ArgumentException.
            if ( this.Log.HasColumn( columnName ) )
            {
                var column = this.Log.GetColumn( columnName );
                ArgumentNullException.ThrowIfNull( column, nameof( column ) );
                if ( column.Source != SourceEnum.Case )
                {
                    throw new ArgumentException( $"The column {columnName}[{column.DataType}] already exists with a different source [{column.Source}]." );
                }
                if ( column.DataType != dataType )
                {
                    throw new ArgumentException( $"The column {columnName}[{column.DataType}] already exists with a different data type [{dataType}]." );
                }

                // For a reused column, the hidden, columnType, derived-name, displayName and
                // displayFormat arguments are ignored.
                return column;

            }
            // A new column is handed to the overload that takes an explicit source, with the
            // source fixed here to SourceEnum.Case.
            return AddColumnLater(columnName, dataType, hidden, columnType, SourceEnum.Case, derivedColumnNames, derivedActivityNames, displayName, displayFormat);
        }

        public SuperColumn[] GetUrlColumns()
        {
            // Filters the combined snapshot from ColumnList, so stored and calculated columns are
            // both checked, in that order; the result is an empty array when no column has Url
            // format.
            return ColumnList.Where(c => c.DisplayFormat == DisplayFormatEnum.Url).ToArray();
        }

    }
}
