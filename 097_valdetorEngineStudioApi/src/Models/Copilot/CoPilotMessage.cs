/*
 * Models copilot thread messages with snake_case property names: each message holds an array of
 * content parts, and each part wraps a text value with its annotations. CoPilotMessageRequest
 * carries a new message for a thread, optionally tied to a session id.
 */
using System;
namespace valdetor.Engine.StudioApi.Models.Copilot
{
    public class CoPilotMessage
    {
        public string id { get; set; }

        public string _object { get; set; }

        public int created_at { get; set; }

        public string thread_id { get; set; }

        public string role { get; set; }

        public CoPilotMessageContent[] content { get; set; }

        public object[] file_ids { get; set; }

        public object copilot_id { get; set; }

        public object run_id { get; set; }

        public string GetFirstMessage()
        {
            if (this.content == null)
                return null;

            if (this.content.Length < 1)
                return null;

            // Yields the first part's text, or null when content is null or empty, or that part or
            // its text is null.
            return this.content?[0]?.text?.value;
        }
    }

    public class CoPilotMessageContent
    {
        public string type { get; set; }

        public CoPilotMessageText text { get; set; }
    }

    public class CoPilotMessageRequest
    {
        public Guid? session_id { get; set; } = null;

        public string thread_id { get; set; }

        public string message { get; set; }
    }

    public class CoPilotMessageText
    {
        public string value { get; set; }

        public object[] annotations { get; set; }
    }
}
