/*
 * Converts four kinds of stored dataset rows (edge, activity, attribute view and variant info)
 * into their MCL configuration counterparts. There is one static method per kind, with no shared
 * state and no database access. Each method is the inverse of the matching MclDatasetReader
 * factory, which ignores the exported DatasetId and stamps its own new dataset id instead.
 */
namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;

public class MclDatasetWriter
{
    /// <summary>
    /// CreatedBy is not exported. On import, MclDatasetReader fills it from the reader's own user
    /// id, so the audit owner does not travel with the file.
    /// </summary>
    public static DatasetEdgeInfoConfiguration TblEdgeInfoToConfiguration(TblDatasetEdgeInfo tblEdgeInfo)
    {
        return new DatasetEdgeInfoConfiguration()
        {
            DatasetId = tblEdgeInfo.DatasetId,
            ActivityName1 = tblEdgeInfo.ActivityName1,
            ActivityName2 = tblEdgeInfo.ActivityName2,
            Color = tblEdgeInfo.Color,
            ConformanceIssueSeverity = tblEdgeInfo.ConformanceIssueSeverity,
            ConformanceSource = tblEdgeInfo.ConformanceSource,
            Description = tblEdgeInfo.Description
        };
    }

    /// <summary>
    /// No row id is exported here, only ActivityName with its display, cost, time and conformance
    /// fields. The reader rebuilds the row under the new dataset id.
    /// </summary>
    public static DatasetActivityInfoConfiguration TblActivityInfoToConfiguration(TblDatasetActivityInfo tblDatasetActivityInfo)
    {
        return new DatasetActivityInfoConfiguration()
        {
            DatasetId = tblDatasetActivityInfo.DatasetId,
            ActivityName = tblDatasetActivityInfo.ActivityName,
            Color = tblDatasetActivityInfo.Color,
            ConformanceIssueSeverity = tblDatasetActivityInfo.ConformanceIssueSeverity,
            ConformanceSource = tblDatasetActivityInfo.ConformanceSource,
            Description = tblDatasetActivityInfo.Description,
            DisplayName = tblDatasetActivityInfo.DisplayName,
            EstimatedCost = tblDatasetActivityInfo.EstimatedCost,
            EsimatedTime = tblDatasetActivityInfo.EsimatedTime,
            IsDerived = tblDatasetActivityInfo.IsDerived
        };
    }

    /// <summary>
    /// DatasetAttributeViewId is exported, and the reader copies it back unchanged without passing
    /// it through ReplaceGuidsList as it does for block and dashboard ids.
    /// </summary>
    public static DatasetAttributeViewConfiguration TblAttributeViewToConfiguration(TblDatasetAttributeView tblDatasetAttributeView)
    {
        return new DatasetAttributeViewConfiguration()
        {
            DatasetId = tblDatasetAttributeView.DatasetId,
            DatasetAttributeViewId = tblDatasetAttributeView.DatasetAttributeViewId,
            DataViewName = tblDatasetAttributeView.DataViewName,
            Description = tblDatasetAttributeView.Description,
            ViewSettings = tblDatasetAttributeView.ViewSettings,
            ViewType = tblDatasetAttributeView.ViewType
        };
    }

    /// <summary>
    /// Both VariantName and VariantFullString are kept, along with the group, description and
    /// conformance fields. The reader maps each of them back one to one.
    /// </summary>
    public static DatasetVariantInfoConfiguration TblVariantInfoToConfiguration(TblDatasetVariantInfo tblInfo)
    {
        return new DatasetVariantInfoConfiguration()
        {
            DatasetId = tblInfo.DatasetId,
            VariantFullString = tblInfo.VariantFullString,
            VariantName = tblInfo.VariantName,
            VariantGroupname = tblInfo.VariantGroupname,
            VarientDescription = tblInfo.VarientDescription,
            ConformanceIssue = tblInfo.ConformanceIssue,
            Severity = tblInfo.Severity,
            ConformanceIssueSeverity = tblInfo.ConformanceIssueSeverity,
            ConformanceNotes = tblInfo.ConformanceNotes,
            ConformanceSource = tblInfo.ConformanceSource
        };
    }
}
