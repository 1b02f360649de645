/*
 * Which log tables form the Python input; values zero and one name no member.
 */
namespace valdetor.Engine.Enrichment.Operators.Python;

public enum PythonInputDataTypeEnum
{
	CaseAndEventTable = 2,
	CaseTable = 3
}
