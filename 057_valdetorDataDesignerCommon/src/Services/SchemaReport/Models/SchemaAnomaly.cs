/*
 * Kinds of schema anomaly, and two severities where Info is the default.
 */
namespace valdetor.DataDesigner.Common.Services.SchemaReport.Models
{
    public enum AnomalyType { OrphanTable, SingleColumnTable, WideTable, ImpliedRelationship }
    public enum AnomalySeverity { Info, Warning }
}
