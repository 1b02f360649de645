namespace valdetor.Engine.Llm.Models
{
    /// <summary>
    /// A model's capability defaults: the largest context window and output token count the model accepts.
    /// </summary>
    public record ModelCapabilityDefault(int MaxContextTokens, int MaxOutputTokens);
}
