/*
 * Two security risk levels, with None first and so the default.
 */
namespace valdetor.DataDesigner.Common.Security
{
    public enum SecurityRiskLevel
    {
        None,
        Critical
    }
}
