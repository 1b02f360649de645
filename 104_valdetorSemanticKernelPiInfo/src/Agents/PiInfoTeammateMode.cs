namespace valdetor.SemanticKernel.PiInfo.Agents;

/// <summary>
/// How the PI Info teammate works: free questions and answers, or the guided business case builder.
/// </summary>
public enum PiInfoTeammateMode
{
    /// <summary>Answers questions about process mining value and ROI, with the calculators and web search.</summary>
    QnA,

    /// <summary>Walks the user through the gated Business Case Builder workflow and writes the document.</summary>
    Builder
}
