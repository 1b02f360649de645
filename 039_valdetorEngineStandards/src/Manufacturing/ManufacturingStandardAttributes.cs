/*
 * Lists manufacturing column names as string constants whose values equal their identifiers. They
 * are plain strings rather than ValdetorAttribute definitions, so they carry no type, format or
 * mandatory flag. StandardManufacturing defines no check that reads them.
 */
using valdetor.Engine.Model;


namespace valdetor.Engine.Standards.Manufacturing
{
	/// <summary>
	/// Manufacturing Standard Attributes
	/// </summary>
	public class ManufacturingStandardAttributes
    {
        public  const string CaseID = "CaseID";
        public const string Activity = "Activity";
        public const string StartTimestamp = "StartTimestamp";
        public const string CompleteTimestamp = "CompleteTimestamp";
        public const string Resource = "Resource";
        public const string Station = "Station";
        public const string PartName = "PartName";
        /// <summary>
        /// PartName_Activity and OrderedQuantity_Activity are keys distinct from PartName and
        /// OrderedQuantity; the suffix is part of the column name itself.
        /// </summary>
        public const string PartName_Activity = "PartName_Activity";
        public const string OrderedQuantity = "OrderedQuantity";
        public const string OrderedQuantity_Activity = "OrderedQuantity_Activity";
        public const string CompletedQuantity = "CompletedQuantity";
        public const string RejectedQuantity = "RejectedQuantity";
        public const string QuantityForMRB = "QuantityForMRB";
        public const string HasRework = "HasRework";
        public const string Span = "Span";
        public const string ReportType = "ReportType";
        public const string IdleTime = "IdleTime";
        public const string ActivityDuration = "ActivityDuration";
        public const string Rework = "Rework";
        public const string Rejected = "Rejected";
        public const string CaseDurationCategory = "CaseDurationCategory";
        public const string Yield = "Yield";
    }
}
