#pragma warning disable CS8618

namespace valdetor.Engine.StudioApi.Models.Dataset;

/// <summary>
/// Only DatasetId, DatasetName, ProjectId and DateCreated must be set in an initializer. The other
/// strings can stay null despite their non-nullable types, because the nullability warning is
/// disabled for this file. DateModified, CreatedBy and ModifiedBy stay null until they are
/// assigned. With no JsonPropertyName attributes here, the JSON names follow the property names and
/// the serializer's naming settings.
/// </summary>
public record GetDatasetsItemReturn
{
    #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GetDatasetsItemReturn ()
        {

        }
        #endregion
    /// <summary>
    /// The ID of the dataset.
    /// </summary>
    public required Guid DatasetId { get; set; }

    /// <summary>
    /// The name of the dataset.
    /// </summary>
    public required string DatasetName { get; set; }

    /// <summary>
    /// The description of the dataset.
    /// </summary>
    public string DatasetDescription { get; set; }

    /// <summary>
    /// The ID of the project.
    /// </summary>
    public required Guid ProjectId { get; set; }

    /// <summary>
    /// The date the dataset was created.
    /// </summary>
    public required DateTime DateCreated { get; set; }

    /// <summary>
    /// The last time the dataset was modified.
    /// </summary>
    public DateTime? DateModified { get; set; }

    /// <summary>
    /// The user that created the dataset.
    /// </summary>
    public Guid? CreatedBy { get; set; }

    /// <summary>
    /// The last user that modified the dataset.
    /// </summary>
    public Guid? ModifiedBy { get; set; }

    /// <summary>
    /// The case ID column name.
    /// </summary>
    public string CaseIdColumnName { get; set; }

    /// <summary>
    /// The activity column name.
    /// </summary>
    public string ActivityColumnName { get; set; }

    /// <summary>
    /// The time column name.
    /// </summary>
    public string TimeColumnName { get; set; }

    /// <summary>
    /// The resource column name.
    /// </summary>
    public string ResourceColumnName { get; set; }

    /// <summary>
    /// The begin time column name.
    /// </summary>
    public string BeginTimeColumnName { get; set; }

    /// <summary>
    /// The expected order column name.
    /// </summary>
    public string ExpectedOrderColumnName { get; set; }

    /// <summary>
    /// Use Date Only Sorting.
    /// </summary>
    public bool UseDateOnlySorting { get; set; }

    /// <summary>
    /// Use Only Event Columns.
    /// </summary>
    public bool UseOnlyEventColumns { get; set; }
}
