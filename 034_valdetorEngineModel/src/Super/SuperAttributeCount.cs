using System.Collections.Generic;

namespace valdetor.Engine.Model.Super
{
    /// <summary>
    /// A class used to return a list of the values in a column with the number of occurance of the value in the column index
    /// This object populates a list in the SuperColumn object
    /// </summary>
    public sealed class SuperAttributeCount
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SuperAttributeCount"/> class.
        /// </summary>
        public SuperAttributeCount()      
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="SuperAttributeCount"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="count">The count.</param>
        public SuperAttributeCount(object value, int count)
        {
            // Value holds the raw column value, which may be any type, and Count is how often it
            // occurs in the column.
            Value = value;
            Count = count;
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        /// <value>
        /// The count.
        /// </value>
        public int Count { get; set; }
    }

    /// <summary>
    /// Container class, which points to a list of the top attribute values in a column and tie the list to the column index number.
    /// </summary>
    public class SuperAttributeCountList
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SuperAttributeCountList"/> class.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public SuperAttributeCountList(string columnName)
        {
            // The list starts empty, so callers can add to it without a null check.
            this.List = new List<SuperAttributeCount>();
            ColumnName = columnName;
        }

        /// <summary>
        /// Gets or sets the list.
        /// </summary>
        /// <value>
        /// The list.
        /// </value>
        public List<SuperAttributeCount> List { get; set; }

        /// <summary>
        /// Gets the name of the column.
        /// </summary>
        /// <value>
        /// The name of the column.
        /// </value>
        public string ColumnName { get; private set; }

        /// <summary>
        /// Gets the column that this list refers to.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public SuperColumn Column
        {
            // Only the engine assembly sets the column link; it stays null until set, while
            // ColumnName is always available.
            get; internal set;
        }
    }
}
