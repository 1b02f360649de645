using System;

namespace valdetor.Studio.Datasets
{
    /// <summary>
    /// Import settings naming the columns that hold the case, activity, times and resource, plus
    /// flags for how events are read and sorted.
    /// </summary>
    public class DatasetParameters
    {
        /// <summary>
        /// Gets or sets the name of the activity column to use when importing a dataset.
        /// </summary>
        /// <value>The name of the activity column.</value>
        public String ActivityColumnName { get; set; }

        /// <summary>
        /// Gets or sets the name of the case identifier column to use when importing a dataset.
        /// </summary>
        /// <value>The name of the case identifier column.</value>
        public String CaseIdColumnName { get; set; }

        /// <summary>
        /// Gets or sets the name of the activity time column to use when importing a dataset.
        /// </summary>
        /// <value>The name of the activity time column.</value>
        public String ActivityTimeColumnName { get; set; }

        /// <summary>
        /// Gets or sets the import of use only event columns.
        /// </summary>
        /// <value><c>true</c> if use only event columns; otherwise, <c>false</c>.</value>
        public Boolean UseOnlyEventColumns { get; set; }

        /// <summary>
        /// Gets or sets the name of the begin time column to use when importing a dataset.
        /// </summary>
        /// <value>The name of the begin time column.</value>
        public String BeginTimeColumnName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is local time.
        /// </summary>
        /// <value><c>true</c> if this instance is local time; otherwise, <c>false</c>.</value>
        public Boolean IsLocalTime { get; set; }

        /// <summary>
        /// Gets or sets the name of the resource column to use when importing a dataset.
        /// </summary>
        /// <value>The name of the resource column.</value>
        public String ResourceColumnName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only the date should be used in sorting events.
        /// </summary>
        /// <value><c>true</c> if only the date should be used in sorting event; <c>false</c>.</value>
        public Boolean UseDateOnlySorting { get; set; }

        /// <summary>
        /// Initializes a new instance of the DatasetParameters class.
        /// </summary>
        public DatasetParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the DatasetParameters class as a copy.
        /// </summary>
        /// <param name="copy">Copy.</param>
        public DatasetParameters(DatasetParameters copy)
        {
            // Every property is a string or a Boolean, so copying each value fully separates this
            // instance from the source; a new property must be added here or copies will lose it.
            ActivityColumnName = copy.ActivityColumnName;
            CaseIdColumnName = copy.CaseIdColumnName;
            ActivityTimeColumnName = copy.ActivityTimeColumnName;
            UseOnlyEventColumns = copy.UseOnlyEventColumns;
            BeginTimeColumnName = copy.BeginTimeColumnName;
            IsLocalTime = copy.IsLocalTime;
            ResourceColumnName = copy.ResourceColumnName;
            UseDateOnlySorting = copy.UseDateOnlySorting;
        }

        /// <summary>
        /// Compares only the five column names; UseOnlyEventColumns, IsLocalTime and
        /// UseDateOnlySorting are ignored. Null and empty are treated as the same "unset" value, so
        /// null versus "" matches, while "Case" versus "case" does not.
        /// </summary>
        internal bool AllColumnParametersSame(DatasetParameters other)
        {
            if (other == null)
                return false;

            // For each column the first check rejects one side set and the other unset; the second
            // compares text only when both are set. Two unset columns therefore count as equal.
            if (string.IsNullOrEmpty(CaseIdColumnName) != string.IsNullOrEmpty(other.CaseIdColumnName))
                return false;

            // InvariantCulture is culture-aware rather than ordinal, so strings that differ only
            // in ways that comparison ignores may still match.
            if (!string.IsNullOrEmpty(CaseIdColumnName) && !string.IsNullOrEmpty(other.CaseIdColumnName) && !CaseIdColumnName.Equals(other.CaseIdColumnName, StringComparison.InvariantCulture))
                return false;

            if (string.IsNullOrEmpty(ActivityColumnName) != string.IsNullOrEmpty(other.ActivityColumnName))
                return false;

            if (!string.IsNullOrEmpty(ActivityColumnName) && !string.IsNullOrEmpty(other.ActivityColumnName) && !ActivityColumnName.Equals(other.ActivityColumnName, StringComparison.InvariantCulture))
                return false;

            if (string.IsNullOrEmpty(ActivityTimeColumnName) != string.IsNullOrEmpty(other.ActivityTimeColumnName))
                return false;

            if (!string.IsNullOrEmpty(ActivityTimeColumnName) && !string.IsNullOrEmpty(other.ActivityTimeColumnName) && !ActivityTimeColumnName.Equals(other.ActivityTimeColumnName, StringComparison.InvariantCulture))
                return false;

            if (string.IsNullOrEmpty(BeginTimeColumnName) != string.IsNullOrEmpty(other.BeginTimeColumnName))
                return false;

            if (!string.IsNullOrEmpty(BeginTimeColumnName) && !string.IsNullOrEmpty(other.BeginTimeColumnName) && !BeginTimeColumnName.Equals(other.BeginTimeColumnName, StringComparison.InvariantCulture))
                return false;

            if (string.IsNullOrEmpty(ResourceColumnName) != string.IsNullOrEmpty(other.ResourceColumnName))
                return false;

            if (!string.IsNullOrEmpty(ResourceColumnName) && !string.IsNullOrEmpty(other.ResourceColumnName) && !ResourceColumnName.Equals(other.ResourceColumnName, StringComparison.InvariantCulture))
                return false;

            return true;
        }

        /// <summary>
        /// True as soon as one column name is set on both sides and equal; an unset column never
        /// counts as a match. Example: both having CaseIdColumnName "Case" returns true even if
        /// every other column differs, while two sets with all names unset return false.
        /// </summary>
        internal bool AnyColumnParametersSame(DatasetParameters other)
        {
            if (other == null)
                return false;

            if (!string.IsNullOrEmpty(CaseIdColumnName) && !string.IsNullOrEmpty(other.CaseIdColumnName) && CaseIdColumnName.Equals(other.CaseIdColumnName, StringComparison.InvariantCulture))
                return true;

            if (!string.IsNullOrEmpty(ActivityColumnName) && !string.IsNullOrEmpty(other.ActivityColumnName) && ActivityColumnName.Equals(other.ActivityColumnName, StringComparison.InvariantCulture))
                return true;

            if (!string.IsNullOrEmpty(ActivityTimeColumnName) && !string.IsNullOrEmpty(other.ActivityTimeColumnName) && ActivityTimeColumnName.Equals(other.ActivityTimeColumnName, StringComparison.InvariantCulture))
                return true;

            if (!string.IsNullOrEmpty(BeginTimeColumnName) && !string.IsNullOrEmpty(other.BeginTimeColumnName) && BeginTimeColumnName.Equals(other.BeginTimeColumnName, StringComparison.InvariantCulture))
                return true;

            if (!string.IsNullOrEmpty(ResourceColumnName) && !string.IsNullOrEmpty(other.ResourceColumnName) && ResourceColumnName.Equals(other.ResourceColumnName, StringComparison.InvariantCulture))
                return true;

            // Reached when no column is set on both sides with the same name, including when every
            // name is unset.
            return false;
        }
    }
}
