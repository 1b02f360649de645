using System;

namespace valdetor.Blazor.SimpleComponents.Inputs.Mention
{
    /// <summary>
    /// One mention typed into a ValdetorInputMention: the trigger that opened it, the text typed
    /// after the trigger character, and the value chosen for it.
    /// </summary>
    public class InputMention
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public Guid TriggerId { get; set; }

        public string SearchString { get; set; } = string.Empty;

        public string ResultValue { get; set; }
    }
}
