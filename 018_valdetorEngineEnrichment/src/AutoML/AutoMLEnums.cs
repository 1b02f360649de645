/*
 * Four enumerations the AutoML code uses to label an attribute's data type, a dataset's viability,
 * a recommendation level and how values spread over time.
 */
namespace valdetor.Engine.Enrichment.AutoML;

public enum AttributeDataType
{
	Numeric = 0,
	Categorical = 1,
	DateTime = 2,
	Boolean = 3,
	HighCardinality = 4,
	Unknown = 5
}

public enum DatasetViability
{
	Unknown = 0,
	High = 1,
	Medium = 2,
	Low = 3,
	NotViable = 4
}

public enum RecommendationLevel
{
	HighlyRecommended = 0,
	Recommended = 1,
	Acceptable = 2,
	NotRecommended = 3,
	Invalid = 4
}

public enum TemporalDistribution
{
	EvenlyDistributed = 0,
	SlightlySkewed = 1,
	HeavilySkewed = 2,
	Concentrated = 3
}
