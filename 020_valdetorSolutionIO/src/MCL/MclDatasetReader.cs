namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;


/// <summary>
/// Reads and imports MCL dataset configurations into the database.
/// This is a pure factory class that maintains GUID consistency within a single operation.
/// </summary>
public class MclDatasetReader
{
    /// <summary>
    /// Datasets are re-keyed by the caller. Each method receives the new dataset ID and only stamps
    /// it onto the record.
    /// </summary>
    private ReplaceGuidsList _replaceGuidsList;
    private ValdetorDatabase _database;
    /// <summary>
    /// Null leaves CreatedBy unset on all created records.
    /// </summary>
    private Guid? _createdByUserId;
    /// <summary>
    /// Stored but not used by any of the creation methods.
    /// </summary>
    private Guid _projectId;

    /// <summary>
    /// Initializes a new instance of the MclDatasetReader class.
    /// </summary>
    /// <param name="replaceGuidsList">Guid replacement list for maintaining GUID consistency</param>
    /// <param name="database">Database instance for importing datasets</param>
    /// <param name="projectId">Project ID for the dataset</param>
    /// <param name="createdByUserId">User ID for audit trails</param>
    public MclDatasetReader(ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid projectId, Guid? createdByUserId = null)
    {
        _replaceGuidsList = replaceGuidsList;
        _database = database;
        _projectId = projectId;
        _createdByUserId = createdByUserId;
    }

    /// <summary>
    /// Creates a TblDatasetEdgeInfo record
    /// </summary>
    public TblDatasetEdgeInfo CreateTblDatasetEdgeInfo(DatasetEdgeInfoConfiguration edgeInfo, Guid newDatasetId)
    {
        return new TblDatasetEdgeInfo()
        {
            DatasetId = newDatasetId,
            ActivityName1 = edgeInfo.ActivityName1,
            ActivityName2 = edgeInfo.ActivityName2,
            Color = edgeInfo.Color,
            ConformanceIssueSeverity = edgeInfo.ConformanceIssueSeverity,
            ConformanceSource = edgeInfo.ConformanceSource,
            Description = edgeInfo.Description,
            CreatedBy = this._createdByUserId
        };
    }

    /// <summary>
    /// Creates a TblDatasetActivityInfo record
    /// </summary>
    public TblDatasetActivityInfo CreateTblDatasetActivityInfo(DatasetActivityInfoConfiguration activityInfo, Guid newDatasetId)
    {
        return new TblDatasetActivityInfo()
        {
            DatasetId = newDatasetId,
            ActivityName = activityInfo.ActivityName,
            Color = activityInfo.Color,
            ConformanceIssueSeverity = activityInfo.ConformanceIssueSeverity,
            ConformanceSource = activityInfo.ConformanceSource,
            Description = activityInfo.Description,
            DisplayName = activityInfo.DisplayName,
            EstimatedCost = activityInfo.EstimatedCost,
            EsimatedTime = activityInfo.EsimatedTime,
            IsDerived = activityInfo.IsDerived,
            CreatedBy = this._createdByUserId
        };
    }

    /// <summary>
    /// Creates a TblDatasetAttributeView record
    /// </summary>
    public TblDatasetAttributeView CreateTblDatasetAttributeView(DatasetAttributeViewConfiguration attributeView, Guid newDatasetId)
    {
        return new TblDatasetAttributeView()
        {
            DatasetId = newDatasetId,
            DatasetAttributeViewId = attributeView.DatasetAttributeViewId,
            DataViewName = attributeView.DataViewName,
            Description = attributeView.Description,
            ViewSettings = attributeView.ViewSettings,
            ViewType = attributeView.ViewType,
            CreatedBy = this._createdByUserId
        };
    }

    /// <summary>
    /// Creates a TblDatasetVariantInfo record
    /// </summary>
    public TblDatasetVariantInfo CreateTblDatasetVariantInfo(DatasetVariantInfoConfiguration variantInfo, Guid newDatasetId)
    {
        return new TblDatasetVariantInfo()
        {
            DatasetId = newDatasetId,
            VariantName = variantInfo.VariantName,
            CreatedBy = this._createdByUserId,
            VariantFullString = variantInfo.VariantFullString,
            ConformanceIssue = variantInfo.ConformanceIssue,
            ConformanceIssueSeverity = variantInfo.ConformanceIssueSeverity,
            ConformanceNotes = variantInfo.ConformanceNotes,
            ConformanceSource = variantInfo.ConformanceSource,
            Severity = variantInfo.Severity,
            VariantGroupname = variantInfo.VariantGroupname,
            VarientDescription = variantInfo.VarientDescription
        };
    }
}
