/*
 * Holds the endpoint, credential, model and sampling settings for a client; temperature defaults
 * to 0.0, the token limit to 100,000, and no timeout is set.
 */
using System;

namespace valdetor.Llm.Base;

public class LlmSettings
{
    // API Configuration
    public string ApiKey { get; set; }
    public string ApiBaseUrl { get; set; } = "https://api.openai.com";
    public string Model { get; set; }

    // Response Configuration
    public double? Temperature { get; set; } = 0.0;
    public int Max_tokens { get; set; } = 100_000;

    // Request Configuration
    public TimeSpan? Timeout { get; set; } = null;
}
