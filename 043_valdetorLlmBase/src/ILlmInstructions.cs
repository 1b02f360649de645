/*
 * Contract mapping an instruction name to its instruction text.
 */
namespace valdetor.Llm.Base;

public interface ILlmInstructions
{
    string GetInstructions(string instructionName);
}
