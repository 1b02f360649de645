/*
 * Collects a success flag and accumulated text lines that report a copilot operation's outcome.
 */
using System.Text;

namespace valdetor.Engine.Transform.Connectors
{
    public class CopilotRunResult()
    {
        private readonly StringBuilder _outText = new StringBuilder();
        /// <summary>
        /// Chains to the parameterless primary constructor, then stores the flag and adds the text
        /// as the first line.
        /// </summary>
        public CopilotRunResult(bool success, string outText) : this()
        {
            Success = success;
            AddLine(outText);
        }

        /// <summary>
        /// Rebuilt from the buffer on each read; every added line ends with a newline.
        /// </summary>
        public string OutText => _outText.ToString();
        public bool Success { get; set; }

        public void AddLine(string line)
        {
            _outText.AppendLine(line);
        }
    }
}
