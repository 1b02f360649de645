/// <summary>
/// Three top-variant filter modes in the global namespace, numbered from 1.
/// </summary>
public enum FilterTopVariantsModeEnum
{
	VariantCount = 1,
	CasePercent = 2,
	VariantPercent = 3
}
