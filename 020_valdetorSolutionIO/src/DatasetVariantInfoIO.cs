using valdetor.DatabaseRepository.Implementation;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Project;
using valdetor.Engine.Types;

using System;
using System.Linq;

namespace valdetor.SolutionIO
{
    public class DatasetVariantInfoIO
    {
        public ValdetorDatabase Database { get; set; }

        public DatasetVariantInfoIO(ValdetorDatabase db)
        {
            Database = db;
        }
        /// <summary>
        /// Loads the variant information for the project and dataset
        /// </summary>
        /// <param name="datasetId">the dataset to retrieve the variant information from</param>
        /// <returns>a SuperVariantInfoList object describing the variants in this dataset</returns>
        public SuperVariantInfoList GetVariantInfoList(Guid datasetId)
        {
            var answer = new SuperVariantInfoList();
            var tblVariantInfos = Database.DatasetVariants.GetInfos(datasetId);
            // A null or empty result gives an empty list, never null.
            if (tblVariantInfos == null || tblVariantInfos.Length == 0)
            {
                return answer;
            }

            foreach (var tblInfo in tblVariantInfos)
            {
                var superInfo = TblToInfo(tblInfo);
                answer.AddVariantInfo(superInfo);
            }

            return answer;
        }

        private static SuperVariantInfo TblToInfo(DatabaseRepository.Models.TblDatasetVariantInfo tblInfo)
        {
            var answer = new SuperVariantInfo()
            {
                ConformanceIssueSeverity = (SeverityEnum?)tblInfo.ConformanceIssueSeverity,
                ConformanceSource = (ConformanceIssueSourceEnum?)tblInfo.ConformanceSource,
                ConformanceNotes = tblInfo.ConformanceNotes,
                VariantFullString = tblInfo.VariantFullString,
                VariantName = tblInfo.VariantName,
                VariantGroupname = tblInfo.VariantGroupname,
                VariantDescription = tblInfo.VarientDescription
            };
            return answer;
        }

        /// <summary>
        /// Fills the supplied list with the data from the database
        /// </summary>
        /// <param name="variantInfoList">the list to fill with the variant info from the database</param>
        /// <param name="datasetId">the dataset to retrieve the variant information from</param>
        public void FillVariantInfoList(SuperVariantInfoList variantInfoList, Guid datasetId)
        {
            // Cleared first, so the list ends up empty when the dataset has no variants and never
            // keeps entries from a previous fill.
            variantInfoList.Clear();
            var tblVariantInfos = Database.DatasetVariants.GetInfos(datasetId);
            if (tblVariantInfos == null || tblVariantInfos.Length == 0)
            {
                return;
            }
            foreach (var tblInfo in tblVariantInfos)
            {
                var superInfo = TblToInfo(tblInfo);
                variantInfoList.AddVariantInfo(superInfo);
            }
        }

    }

}
