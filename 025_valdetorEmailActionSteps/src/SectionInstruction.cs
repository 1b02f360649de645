namespace valdetor.Email.ActionSteps
{
    /// <summary>
    /// One extra section of the AI automatic report: its heading and what the model is asked to
    /// write under it.
    /// </summary>
    public class SectionInstruction
    {
        public string Title { get; set; }
        public string Instruction { get; set; }
    }
}
