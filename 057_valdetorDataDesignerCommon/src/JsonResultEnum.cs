/*
 * Outcome values for a JSON result: success, nothing to change, or error.
 */
namespace valdetor.DataDesigner.Common
{
    public enum JsonResultEnum
    {
        Success,
        NoChangesNeeded,
        Error
    }
}
