/*
 * File extensions the studio uses; each includes its leading dot, ready to append.
 */
namespace valdetor.Studio.Types;

public class StudioConstants
{
    public const string BinaryFileExtension = ".mzz";
    public const string CSVFileExtension = ".csv";
    public const string ParquetFileExtension = ".parquet";
    public const string OcelFileExtension = ".jsonocel";
}
