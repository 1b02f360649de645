/*
 * Estimates the memory a loaded log needs from three parts: cached strings, stored non-calculated
 * columns, and the case view. It converts the totals to gigabytes for a console report.
 */
using System;
using valdetor.Engine.Model;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.ScriptEngine
{
    public class MemorySizes
    {
        public long StringCacheSize { get; set; }
        public long ColumnsSize { get; set; }
        public long CaseViewSize { get; set; }
    }

    public class MemoryEstimator
    {
        public static MemorySizes EstimateMemory(SuperLog log)
        {
            var sizes = new MemorySizes() { StringCacheSize = 0 };
            // Each string counts 4 bytes plus 2 per UTF-16 character: "abc" counts 10 bytes, and a
            // null entry counts 4.
            for (var ind = 0; ind < log.StringCache.Count; ind++ )
            {
                var value = log.StringCache.GetText(ind);
                sizes.StringCacheSize += 4 + 2 * (value?.Length ?? 0);
            }

            sizes.ColumnsSize = 0;

            // The cast throws InvalidCastException if the table is not a SuperTable. Calculated
            // columns are skipped because only stored data is counted.
            foreach (var column in ((SuperTable)log.CaseTable).ColumnList)
            {
                if (!column.IsCalculated)
                {
                    sizes.ColumnsSize += SizeofData(column);
                }
            }

            foreach (var column in ((SuperTable)log.EventTable).ColumnList)
            {
                if (!column.IsCalculated)
                {
                    sizes.ColumnsSize += SizeofData(column);
                }
            }


            sizes.CaseViewSize = 0;

            // Counts 34 bytes per case and 34 per event, so a case with 3 events adds 136.
            foreach (var row in log.CaseView.Rows)
            {
                sizes.CaseViewSize += 34;
                for (var index = 0; index < row.EventCount; index++)
                {
                    sizes.CaseViewSize += 34;
                } 
            }

            return sizes;
        }

        /// <summary>
        /// Per-row size multiplied by row count. A column with no rows counts as zero bytes,
        /// and the int product can overflow on very large columns.
        /// </summary>
        private static int  SizeofData(SuperColumn column)
        {
            int len;
            int size;

            switch (column.DataType)
            {
                // An unlisted data type throws ArgumentException, which aborts the whole estimate.
                case TypeEnum.Boolean: size = sizeof(Int32); break;
                case TypeEnum.DateTime: size = sizeof(Int64); break;
                case TypeEnum.Double: size = sizeof(Double) + sizeof(Int32); break;
                case TypeEnum.Single: size = sizeof(Byte) + sizeof(Int32); break;
                case TypeEnum.Int32: size = sizeof(Int64); break;
                case TypeEnum.Int64: size = sizeof(Int64) + sizeof(Int32); break;
                case TypeEnum.String: size = sizeof(Int64) + sizeof(Int32); break;

                case TypeEnum.TimeSpan: size = sizeof(Int64) + sizeof(Int32); break;
                default:
                    throw (new ArgumentException("Unknown data type"));
            }
            len = column.GetRowCount();
            return (len * size);
            
        }


        public static double BytesToGB(long byteLength)
        {
            // Divides by 2^30, so 1073741824 bytes report as 1.00 GB.
            return ((double)byteLength) / 1073741824.0;
        }

        public static void WriteSizesToConsole(SuperLog log)
        {
            var sizes = EstimateMemory(log);
            Console.WriteLine($"Expected String memory: {BytesToGB(sizes.StringCacheSize):0.00} GB");
            Console.WriteLine($"Expected memory from columns: {BytesToGB(sizes.ColumnsSize):0.00} GB"); 
            Console.WriteLine($"Expected memory from caseview: {BytesToGB(sizes.CaseViewSize):0.00} GB");
            var total = sizes.ColumnsSize + sizes.StringCacheSize + sizes.CaseViewSize;
            Console.WriteLine($"Total expected memory: {BytesToGB(total):0.00} GB");

        }
    }
}
