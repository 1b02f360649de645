using System;
using System.Reflection;
using System.Threading.Tasks;
using Parquet;
using Parquet.Schema;

namespace valdetor.Engine.Parquet
{
    /// <summary>
    /// Writes and reads one whole column as a typed array (string[], int?[], DateTime[] ...) through the
    /// typed WriteAsync / ReadAsync of the Parquet package. The array's element type must match the field:
    /// T?[] for a nullable field, T[] for a required one.
    /// </summary>
    public static class ParquetColumnIO
    {
        public static Task WriteColumnAsync(ParquetRowGroupWriter rowGroup, DataField field, Array values)
        {
            Type element = values.GetType().GetElementType()!;
            if (element == typeof(string))
                return rowGroup.WriteAsync(field, (string[])values);
            if (element == typeof(byte[]))
                return rowGroup.WriteAsync(field, (byte[][])values);
            Type? underlying = Nullable.GetUnderlyingType(element);
            string method = underlying != null ? nameof(WriteNullable) : nameof(WriteRequired);
            return (Task)Generic(method, underlying ?? element).Invoke(null, new object[] { rowGroup, field, values })!;
        }

        public static async Task<Array> ReadColumnAsync(ParquetRowGroupReader rowGroup, DataField field)
        {
            int count = checked((int)rowGroup.RowCount);
            // A string column read from a file has the CLR type ReadOnlyMemory<char>.
            if (field.ClrType == typeof(string) || field.ClrType == typeof(ReadOnlyMemory<char>))
            {
                var strings = new string[count];
                await rowGroup.ReadAsync(field, strings.AsMemory());
                return strings;
            }
            if (field.ClrType == typeof(byte[]))
            {
                var bytes = new byte[count][];
                await rowGroup.ReadAsync(field, bytes.AsMemory());
                return bytes;
            }
            Type type = Nullable.GetUnderlyingType(field.ClrType) ?? field.ClrType;
            string method = field.IsNullable ? nameof(ReadNullable) : nameof(ReadRequired);
            return await (Task<Array>)Generic(method, type).Invoke(null, new object[] { rowGroup, field, count })!;
        }

        private static MethodInfo Generic(string name, Type type) =>
            typeof(ParquetColumnIO).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.MakeGenericMethod(type);

        private static Task WriteNullable<T>(ParquetRowGroupWriter rowGroup, DataField field, T?[] values) where T : struct =>
            rowGroup.WriteAsync<T>(field, new ReadOnlyMemory<T?>(values));

        private static Task WriteRequired<T>(ParquetRowGroupWriter rowGroup, DataField field, T[] values) where T : struct =>
            rowGroup.WriteAsync<T>(field, new ReadOnlyMemory<T>(values));

        private static async Task<Array> ReadNullable<T>(ParquetRowGroupReader rowGroup, DataField field, int count) where T : struct
        {
            var values = new T?[count];
            await rowGroup.ReadAsync<T>(field, values.AsMemory());
            return values;
        }

        private static async Task<Array> ReadRequired<T>(ParquetRowGroupReader rowGroup, DataField field, int count) where T : struct
        {
            var values = new T[count];
            await rowGroup.ReadAsync<T>(field, values.AsMemory());
            return values;
        }
    }
}
