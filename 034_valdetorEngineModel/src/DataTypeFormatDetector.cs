/*
 * Declares a type with only an empty parameterless constructor.
 */
namespace valdetor.Engine.Model
{
    public class DataTypeFormatDetector
    {
        public DataTypeFormatDetector()
        {
        }
    }
}
