/*
 * Pairs a column name with a boxed value. As a record, two instances are equal when both property
 * values are equal.
 */
using System.Dynamic;
using valdetor.Engine.Tranform.Connectors;
using valdetor.Engine;
using System.Data.Common;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;
using valdetor.Engine.TranformData.Results;
using valdetor.Engine.Model.Super;
using valdetor.Engine.IO.Csv;

namespace valdetor.Engine.TranformData
{
    public record NamedObject
    {
        public NamedObject(string ColumnName, object Value)
        {
            this.ColumnName = ColumnName;
            this.Value = Value;
        }

        public string ColumnName { get; init; }
        public object Value { get; init; }

        /// <summary>
        /// Lets callers write var (name, value) = namedObject.
        /// </summary>
        public void Deconstruct(out string ColumnName, out object Value)
        {
            ColumnName = this.ColumnName;
            Value = this.Value;
        }
    }
}
