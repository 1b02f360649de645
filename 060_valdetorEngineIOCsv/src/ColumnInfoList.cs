/*
 * Wraps the column array and renumbers each column's ColumnIndex to its array position whenever
 * the array is assigned. It also offers lookup of a column by its current name.
 */
using System.Linq;

namespace valdetor.Engine.IO.Csv
{
    public class ColumnInfoList
    {
        private ColumnInfo[] _columnInfos = System.Array.Empty<ColumnInfo>();

        public ColumnInfo[] Data
        {
            get => _columnInfos;
            set
            {
                _columnInfos = value;
                if (_columnInfos != null)
                {
                    for (var i = 0; i < _columnInfos.Length; i++)
                    {
                        // This changes the ColumnInfo objects themselves, so every holder of the
                        // same instances sees the new indices.
                        _columnInfos[i].ColumnIndex = i;
                    }
                }
            }
        }
        
        public int Length => Data.Length;

        public ColumnInfo GetColumnInfo(string columnName)
        {
            if (Data == null)
                return null;

            // This is an exact, case-sensitive match on the current ColumnName, not
            // OriginalColumnName. If names repeat, the first one wins, and null is returned when
            // none matches.
            return Data.Where(p => p.ColumnName == columnName).FirstOrDefault();
        }
    }
}
