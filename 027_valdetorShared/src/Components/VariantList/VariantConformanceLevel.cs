/*
 * Four grades of variant conformance, ending with Unknown.
 */
namespace valdetor.Shared.Components.VariantList
{
    public enum VariantConformanceLevel
    {
        Conforming,
        Borderline,
        NonConforming,
        Unknown
    }
}
