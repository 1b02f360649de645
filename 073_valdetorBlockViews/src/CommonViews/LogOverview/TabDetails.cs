/*
 * Holds the details of one log column for the overview tab, built either from a bare name and
 * special type or from a SuperColumn's metadata. CompareTo sorts these entries: special columns by
 * their SpecialColumnType value, then plain columns, then derived-only ones, then calculated ones,
 * with display name breaking ties within a group.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.BlockViews.CommonViews.LogOverview
{
    class TabDetails : IComparable
    {
        public String ColumnName { get; set; }

        public String DisplayName { get; set; }

        public bool IsCalculatedColumn { get; set; }

        public bool IsDerivedColumn { get; set; }

        public bool IsCaseColumn { get; set; }

        public String Description { get; set; }

        public String DataType { get; set; }

        public bool IsPerformanceColumn { get; set; }

        public bool IsConformanceColumn { get; set; }

        public SuperColumnType? ColumnType { get; set; }

        public SpecialColumnType SpecialColumnType { get; set; }

        public TabDetails()
        {

        }

        /// <summary>
        /// Used for entries not backed by a SuperColumn: every flag is false, Description and
        /// DataType are empty strings, and ColumnType is null.
        /// </summary>
        public TabDetails(string columnName, string displayName, SpecialColumnType columnType)
        {
            ColumnName = columnName;
            DisplayName = displayName;
            SpecialColumnType = columnType;
            IsCaseColumn = false;
            IsCalculatedColumn = false;
            IsDerivedColumn = false;
            Description = String.Empty;
            DataType = String.Empty;
            IsPerformanceColumn = false;
            IsConformanceColumn = false;
            ColumnType = null;
        }

        /// <summary>
        /// Copies the column's metadata but keeps the caller's SpecialColumnType. A column counts
        /// as performance only if it is a TimeSpan and not calculated, so a calculated TimeSpan
        /// column gets false.
        /// </summary>
        public TabDetails(SuperColumn column, SpecialColumnType columnType)
        {
            SpecialColumnType = columnType;
            this.ColumnName = column.ColumnName;
            this.DisplayName = column.DisplayName;
            this.IsCaseColumn = column.Source == SourceEnum.Case;
            this.IsCalculatedColumn = column.IsCalculated;
            this.IsDerivedColumn = column.IsDerived;
            this.Description = column.Description;
            this.DataType = GetDataTypeString(column.DataType);
            this.IsPerformanceColumn = column.DataType == TypeEnum.TimeSpan && column.IsCalculated == false;
            this.IsConformanceColumn = column.ConformanceIssue;
            this.ColumnType = column.ColumnType;

        }

        /// <summary>
        /// Same mapping as the SuperColumn constructor, but the display name comes from the caller
        /// instead of the column, and SpecialColumnType is None so the entry sorts among the
        /// regular columns.
        /// </summary>
        public TabDetails(SuperColumn column, string displayName)
        {
            this.DisplayName = displayName;
            this.ColumnName = column.ColumnName;
            IsCalculatedColumn = column.IsCalculated;
            IsDerivedColumn = column.IsDerived;
            SpecialColumnType = SpecialColumnType.None;
            IsCaseColumn = column.Source == SourceEnum.Case;
            this.Description = column.Description;
            this.DataType = GetDataTypeString(column.DataType);
            this.IsPerformanceColumn = column.DataType == TypeEnum.TimeSpan && column.IsCalculated == false;
            this.IsConformanceColumn = column.ConformanceIssue;
            this.ColumnType = column.ColumnType;
        }


        /// <summary>
        /// Int32 and Int64 both show as "Integer"; any other value shows as its enum member name.
        /// </summary>
        private static string GetDataTypeString(TypeEnum type)
        {
            switch (type)
            {
                case TypeEnum.Int32:
                    return "Integer";

                case TypeEnum.Int64:
                    return "Integer";

                default:
                    return Enum.GetName(typeof(TypeEnum), type);
            }                
        }

        #region IComparable
        public int CompareTo(Object obj)
        {
            // A null argument returns -1, so this entry sorts before null.
            if (obj is null)
            {
                return -1;
            }
            TabDetails info = obj as TabDetails;

            // If either side is special, only the enum values decide the order; the flags and
            // names are ignored.
            if (SpecialColumnType != SpecialColumnType.None || info.SpecialColumnType != SpecialColumnType.None)
            {
                return SpecialColumnType.CompareTo(info.SpecialColumnType);
            }

            // Both entries are in the same group (plain, derived-only or calculated), so they sort
            // by DisplayName.
            if ((IsCalculatedColumn == info.IsCalculatedColumn) && (IsDerivedColumn == info.IsDerivedColumn))
            {
                return DisplayName.CompareTo(info.DisplayName);
            }

            // This entry is plain and the other is not, so this one comes first.
            if (IsDerivedColumn == false && IsCalculatedColumn == false)
            {
                return -1;
            }

            // A derived-only entry goes after plain entries and before calculated ones.
            if ((IsDerivedColumn == true) && (IsCalculatedColumn == false))
            {

                if (info.IsDerivedColumn == false && info.IsCalculatedColumn == false)
                {
                    return 1;
                }
                return -1;
            }
            // This entry is calculated, so it goes after any entry that is not calculated.
            if (info.IsCalculatedColumn == false)
            {
                return 1;
            }

            return -1;
        }
        #endregion
    }
}
