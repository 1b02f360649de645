/*
 * Kinds of prediction task; values start at one, so default zero names no member.
 */
namespace valdetor.Engine.Enrichment.Operators.AI;

public enum PredictionTypeEnum
{
	Classification = 1,
	Regression = 2,
	Clustering = 3,
	TimeSeries = 4,
	AnomalyDetection = 5,
	Recommendation = 6
}
