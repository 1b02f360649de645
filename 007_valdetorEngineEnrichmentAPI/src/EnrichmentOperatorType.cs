namespace valdetor.Engine.EnrichmentAPI;

/// <summary>
/// The operator_type of an enrichment block. Filter is the clean-up kind (1 in the Studio's
/// block type mapping), such as trimming string attributes.
/// </summary>
public enum EnrichmentOperatorType
{
    Filter = 1
}
