/*
 * Kinds of data source input, with Default as the zero value.
 */
namespace valdetor.Shared.Enums
{
    public enum EDataSourceType
    {
        Default,
        Csv,
        XES,
        Package,
        ValdetorBinary,
        Parquet
    }
}
