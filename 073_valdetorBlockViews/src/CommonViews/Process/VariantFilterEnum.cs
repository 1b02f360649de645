/*
 * Variant filter choices for block views, numbered from 1. Each Display attribute supplies the
 * label, so All is labelled Default.
 */
using System.ComponentModel.DataAnnotations;

namespace valdetor.BlockViews.CommonViews.Process
{
	/// <summary>
	/// Collection of Variant Filters for BlockViews
	/// </summary>
	public enum VariantFilterEnum
	{
		[Display(Name = "Default")]
		All = 1,
		[Display(Name = "Conformance Issues")]
		ConformanceIssues,
		[Display(Name = "No Conformance Issues")]
		NoConformancesIssues,
		[Display(Name = "High Severity Issues")]
		SeverityHigh,
		[Display(Name = "Medium Severity Issues")]
		SeverityMedium,
		[Display(Name = "Low Severity Issues")]
		SeverityLow
	}

}
