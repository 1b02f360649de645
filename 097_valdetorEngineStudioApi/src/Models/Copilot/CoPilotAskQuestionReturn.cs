/*
 * Holds a copilot question's success flag, timeout flag and response text.
 */
namespace valdetor.Engine.StudioApi.Models.Copilot
{
    public class CoPilotAskQuestionReturn
    {

        public bool Success { get; set; }

        private bool _timeout;

        public bool TimeOut
        {
            get => _timeout;

            set
            {
                _timeout = value;
                // Any TimeOut assignment, even false, forces Success to false.
                this.Success = false;
            }
        }

        public string Response { get; set; }
    }
}
