/*
 * Defines three recommendation levels, numbered so that a smaller value means a higher level.
 */
namespace valdetor.Studio.Dashboard.Panels.Recommendation
{
	internal enum RecommendationLevel
	{
		High = 1,
		Medium = 2,
		Low = 3,
	}
}
