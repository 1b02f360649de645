namespace valdetor.Engine.Chatbot.OpenAI
{
    /// <summary>
    /// Mirrors the list envelope of the thread messages endpoint; the sample below shows one
    /// assistant reply and one user message.
    /// </summary>
    public class ResponseMessagesWrapper
    {
		/*
		 {"data": 
			[
				{
					"id": "<message-id-1>", 
					"object": "thread.message", 
					"created_at": 1712240572, 
					"assistant_id": "<assistant-id>", 
					"thread_id": "<thread-id>", 
					"run_id": "<run-id>", 
					"role": "assistant", 
					"content": [
						{
							"type": "text", 
							"text": {
								"value": "Hello there! How can I... of the day?", 
								"annotations": []
							}
						}
					], 
					"file_ids": [], 
					"metadata": {}
				}
				,
				{
					"id": "<message-id-2>", 
					"object": "thread.message", 
					"created_at": 1712240570, 
					"assistant_id": null, 
					"thread_id": "<thread-id>", 
					"run_id": null, 
					"role": "user", 
					"content": [
						{
							"type": "text", "text": {"value": "hello", "annotations": []}
						}
					], 
					"file_ids": [], 
					"metadata": {}
				}
			], 
			"object": "list", 
			"first_id": "<message-id-1>", 
			"last_id": "<message-id-2>", 
			"has_more": false
		}
		*/

        public string? @object { get; set; }
        /// <summary>
        /// May be null when the response has no data field; ListMessages then returns an empty
        /// array.
        /// </summary>
        public MessageResponse[]? data { get; set; }
        public string? first_id { get; set; }
        public string? last_id { get; set; }
        /// <summary>
        /// True when more messages exist beyond this page.
        /// </summary>
        public bool has_more { get; set; }
    }
}
