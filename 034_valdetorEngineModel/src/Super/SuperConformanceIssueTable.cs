/*
 * Stores one row per conformance issue found in a case. Each row has two Int32 columns, the row
 * index of the owning case and the issue's ID. GetNextAvailableRow reserves a row and fills the
 * case column, growing storage as needed, and the caller then sets the issue ID. Saving and
 * loading add a version number in front of the base table data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using valdetor.SuperWriter;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperConformanceIssueTable : SuperTable
    {
        public SuperTable ParentTable { get; private set; }

        public override ReadOnlyCollection<SuperColumn> ColumnList
        {
            get
            {
                // Copies the base column list into a new read-only collection, so callers cannot
                // change the table's columns.
                List<SuperColumn> list = new List<SuperColumn>();
                list.AddRange(_columnList);
                return new ReadOnlyCollection<SuperColumn>(list);
            }
        }

        public SuperConformanceIssueTable(SuperLog log, SuperTable parentTable) : base(log)
        {
            this.ParentTable = parentTable;

            AddColumn("InternalCaseId", TypeEnum.Int32, true);
            AddColumn(ConformanceIssueIdColumnName, TypeEnum.Int32, true);
            FinishTableSetup(10000);
        }

        public const string ConformanceIssueIdColumnName = "ConformanceIssueId";

        public int GetNextAvailableRow(SuperCaseRow curCase)
        {
            // An unset table starts with room for 10000 rows. A full table doubles its capacity,
            // so 10000 rows grow to 20000.
            if (RowCapacity == 0)
                FinishTableSetup(10000);
            else
            if (RowCount >= RowCapacity)
                ExpandRowCapacity(RowCapacity * 2);

            int newRow = GetNextRowIndex();
            SetValue(newRow, "InternalCaseId", curCase.RowIndex);

            return newRow;
        }

        public void SaveToStream(Stream stream)
        {
            var writer = new SuperBinaryWriter(stream);

            int version = 1;
            // The version comes before the base table data, so LoadFromStream must read it before
            // calling the base loader.
            writer.Write(version);

            base.SaveToStream(stream);
        }

        public void LoadFromStream(Stream stream)
        {
            var reader = new SuperBinaryReader(stream);

            int version = reader.ReadInt32();

            base.LoadFromStream(stream);

        }
    }
}
