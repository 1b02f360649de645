namespace valdetor.Engine.Model.Super
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using valdetor.Engine.Types;
    using valdetor.SuperWriter;

    /// <summary>
    /// An event table is a list of columns and rows.   The columns describes the raw data
    /// while the rows are the actual data which exists in the columns.
    /// </summary>
    public sealed class SuperEventTable : SuperTable
    {
        #region Constructors

        // create a blank table for the log

        /// <summary>
        /// Creates an event table for a log where the parent is the new case table.
        /// </summary>
        /// <param name="log">The log that this table resides in</param>
        /// <param name="parentTable">The parent table of the event table.</param>
        public SuperEventTable(SuperLog log, SuperTable parentTable)
            :
            base(log)
        {
            ParentTable = parentTable;
            // Every event table starts with the hidden InternalCaseId column, which
            // GetNextAvailableRow and AddActivity fill to tie each event to its case.
            AddColumn(InternalCaseIdColumnName, TypeEnum.Int32, true);
        }

        #endregion Constructors

        #region Public Properties

        public SuperColumn ActivityColumn
        {
            get
            {
                // Throws if the activity column name has not been set yet, for example before
                // loading or setup.
                System.ArgumentNullException.ThrowIfNull(ActivityColumnName, nameof(ActivityColumnName));
                return GetColumn(ActivityColumnName);
            }
        }

        public const string InternalCaseIdColumnName = "InternalCaseId";

        public const string EventIndexColumnName = "InternalEventIndex";

        /// <summary>
        /// The ColumnList property returns a list of all the columns in the event table.
        /// </summary>
        public override ReadOnlyCollection<SuperColumn> ColumnList
        {
            get
            {
                List<SuperColumn> columnList = new List<SuperColumn>();
                columnList.AddRange(this._columnList);
                if (Log.HasActivityStartTime)
                {
                    // Only the raw column list is searched, so renaming here changes the shared
                    // column object itself and the new display name stays after this getter
                    // returns.
                    SuperColumn column = this._columnList.Where(p => p.ColumnName == "ActivityTime").FirstOrDefault();
                    if (column != null)
                    {
                        column.DisplayName = "Activity End Time";
                    }
                }
                // Calculated columns are rebuilt on every read of this property and are never
                // stored in the raw column list, so each call returns a new list.
                AddCalculatedColumn(columnList, "~calc~TimeOfDay", "Time of day", TypeEnum.Single, "The time of day in hours", SourceEnum.Event, DisplayFormatEnum.Time);
                AddCalculatedColumn(columnList, "~calc~DayOfWeek", "Day of week", TypeEnum.String, "The day of the week", SourceEnum.Event, DisplayFormatEnum.Text);
                AddCalculatedColumn(columnList, "~calc~ActivityCost", "Activity Cost", TypeEnum.Single, "The estimated cost of the activity", SourceEnum.Event, DisplayFormatEnum.Currency);
                AddCalculatedColumn(columnList, "~calc~EstimateTime", "Estimated Time", TypeEnum.TimeSpan, "The estimated time the activity takes", SourceEnum.Event, DisplayFormatEnum.TimeSpan);
                AddCalculatedColumn(columnList, "~calc~IdleTime", "Idle Time", TypeEnum.TimeSpan, "The time from previous activity to this one", SourceEnum.Event, DisplayFormatEnum.TimeSpan);
                AddCalculatedColumn(columnList, "~calc~IdleTimeAfter", "Idle Time After", TypeEnum.TimeSpan, "The time from this activity to the next", SourceEnum.Event, DisplayFormatEnum.TimeSpan);
                // With a start time in the log there are separate relative start and end columns;
                // without one, the same "~calc~RelativeEndTime" key is shown as "Relative Time",
                // so code reading that key works either way.
                if (Log.HasActivityStartTime)
                {
                    AddCalculatedColumn(columnList, "~calc~ActivityDuration", "Activity Duration", TypeEnum.TimeSpan, "The duration of the activity when there is a start and end time in log", SourceEnum.Event, DisplayFormatEnum.TimeSpan);
                    AddCalculatedColumn(columnList, "~calc~RelativeStartTime", "Relative Start Time", TypeEnum.Single, "The relative start time of the activity in relation to the case", SourceEnum.Event, DisplayFormatEnum.Number2);
                    AddCalculatedColumn(columnList, "~calc~RelativeEndTime", "Relative End Time", TypeEnum.Single, "The relative end time of the activity in relation to the case", SourceEnum.Event, DisplayFormatEnum.Number2);
                }
                else
                {
                    AddCalculatedColumn(columnList, "~calc~RelativeEndTime", "Relative Time", TypeEnum.Single, "The relative end time of the activity in relation to the case", SourceEnum.Event, DisplayFormatEnum.Number2);
                }
                return new ReadOnlyCollection<SuperColumn>(columnList);
            }
        }

        /// <summary>
        /// Gets and sets the name of the activity column within the event table
        /// </summary>
        public string ActivityColumnName { get; set; }

        /// <summary>
        /// ExpectedOrderColumnName is the name of the column that define the order of the activity.  This is optional and if not present in the log the value will be set to null.
        /// </summary>
        [field: NonSerialized]
        public string ExpectedOrderColumnName { get; set; }

        /// <summary>
        /// Gets the parent table of the event table.
        /// </summary>
        public SuperTable ParentTable { get; private set; }

        /// <summary>
        /// ResourceColumnName is the name of the column that the resource name is on.   This is optional and if not present the value in the log will be set to null.
        /// </summary>
        public string ResourceColumnName { get; set; }

        /// <summary>
        /// StartTimeColumnName is the name of the column that the activity start time is on.   This is optional and if not present the value in the log will be set to null.
        /// </summary>
        public string StartTimeColumnName { get; set; }

        /// <summary>
        /// Gets or sets the name of the column that the case time information will be stored on.
        /// </summary>
        public string TimeColumnName { get; set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Returns the next available row in the event table.   This is typically used to add a new row.
        /// </summary>
        /// <param name="curCase">The case the event belongs to.</param>
        /// <returns></returns>
        public SuperEventRow GetNextAvailableRow(SuperCaseRow curCase)
        {
            // This overload links the row to the case object as well as setting the internal case
            // id from the case row's RowIndex.
            SuperEventRow newRow = new SuperEventRow(this, this.GetNextRowIndex(), curCase);
            newRow.SetInternalCaseId(curCase.RowIndex);
            return newRow;
        }

        public SuperEventRow GetNextAvailableRow(int caseRowIndex)
        {
            // This overload only knows the case index, so the row gets the internal case id but no
            // case object.
            SuperEventRow newRow = new SuperEventRow(this, this.GetNextRowIndex());
            newRow.SetInternalCaseId(caseRowIndex);
            return newRow;
        }

        #endregion Public Methods

        #region Public Methods

        /// <summary>
        /// Add a column that is immediately available.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="dataType">The datatype expected of the column.  The column must either not exist or be of this type.</param>
        /// <param name="hidden">True if we want the column to be hidden</param>
        /// <param name="columnType">The type of column.</param>
        /// <param name="derivedColumnNames">The names of the columns that contributes to calculating the value in this column</param>
        /// <param name="derivedActivityNames">The names of the activities that contribute to calculating the value in this column</param>
        /// <param name="displayName">Human readable name for the column</param>
        /// <param name="displayFormat">String display format</param>
        /// <returns>The added column</returns>
        public SuperColumn AddColumnLater(string columnName, TypeEnum dataType, bool hidden, SuperColumnType columnType, string[] derivedColumnNames, string[] derivedActivityNames, string displayName, DisplayFormatEnum displayFormat)
        {
            // An existing log column with the same name is reused only if it is an event column of
            // the same data type; otherwise an exception is thrown rather than making a second
            // column with that name.
            if (Log.HasColumn(columnName))
            {
                SuperColumn column = Log.GetColumn(columnName);

                // Log.HasColumn returned true, so a null here means the log's lookup and existence
                // check do not agree.
                System.ArgumentNullException.ThrowIfNull(column, nameof(column));

                if (column.Source != SourceEnum.Event)
                {
                    throw new ArgumentException($"The column {columnName}[{column.DataType}] already exists with a different source [{column.Source}].");
                }
                if (column.DataType != dataType)
                {
                    throw new ArgumentException($"The column {columnName}[{column.DataType}] already exists with a different data type [{dataType}].");
                }
                return column;
            }

            // A new column is always given the Event source, which matches the source check on
            // reuse above.
            return AddColumnLater(columnName, dataType, hidden, columnType, SourceEnum.Event, derivedColumnNames, derivedActivityNames, displayName, displayFormat);
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            SuperBinaryWriter binaryWriter = new SuperBinaryWriter(stream);

            int version = 1;
            // The version number is written first so a reader can tell the layout before reading
            // anything else; LoadFromStream reads it back but does not branch on it.
            binaryWriter.Write(version);

            // The order of these five fields must match LoadFromStream exactly, since the reader
            // consumes them by position with no names in the stream.
            binaryWriter.Write(TimeColumnName);
            binaryWriter.Write(ActivityColumnName);
            // These three names are optional and may be null, so they use the null-aware write;
            // TimeColumnName and ActivityColumnName are written plainly and are expected to be
            // set.
            binaryWriter.WriteUsingNull(ResourceColumnName, typeof(string));
            binaryWriter.WriteUsingNull(StartTimeColumnName, typeof(string));
            binaryWriter.WriteUsingNull(ExpectedOrderColumnName, typeof(string));

            // The base table data follows the event-table fields in the same stream, so the base
            // load must also run after these fields are read.
            base.SaveToStream(stream);
        }

        /// <summary>
        /// Loads the event table from a binary stream.
        /// </summary>
        /// <param name="stream">The stream to read the binary data from</param>
        public void LoadFromStream(System.IO.Stream stream)
        {
            SuperBinaryReader binaryReader = new SuperBinaryReader(stream);

            int version = binaryReader.ReadInt32();

            // Reads in the same order SaveToStream writes: time, activity, then the three nullable
            // names, then the base table.
            TimeColumnName = binaryReader.ReadString();
            ActivityColumnName = binaryReader.ReadString();
            ResourceColumnName = binaryReader.ReadUsingNull(typeof(string));
            StartTimeColumnName = binaryReader.ReadUsingNull(typeof(string));
            ExpectedOrderColumnName = binaryReader.ReadUsingNull(typeof(string));

            base.LoadFromStream(stream);
        }

        public SuperEventRow AddActivity(SuperCaseRow caseRow, string activityName, DateTime activityTime)
        {
            SuperEventRow eventRow;
            eventRow = this.GetNextAvailableRow(caseRow);
            // These checks run after a row index has already been taken, so a missing column name
            // can leave an unfilled row behind.
            System.ArgumentNullException.ThrowIfNull(ActivityColumnName, nameof(ActivityColumnName));
            System.ArgumentNullException.ThrowIfNull(TimeColumnName, nameof(TimeColumnName));
            eventRow.SetValue(ActivityColumnName, activityName);
            eventRow.SetValue(TimeColumnName, activityTime);
            // This overrides the RowIndex-based id set by GetNextAvailableRow with the case row's
            // InternalCaseId, so the two values can differ.
            eventRow.SetInternalCaseId(caseRow.InternalCaseId);
            return eventRow;
        }

        #endregion Public Methods
    }
}
