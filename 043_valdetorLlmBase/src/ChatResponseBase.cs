using System;

namespace valdetor.Llm.Base;

/// <summary>
/// Success depends only on ErrorMessage, so a response with empty Text can still report success.
/// </summary>
public class ChatResponseBase
{
    /// <summary>
    /// The JSON request.
    /// </summary>
    public string InputJson { get; set; }

    /// <summary>
    /// The raw json response from the ai endpoint.
    /// </summary>
    public string RestResponse { get; set; }

    /// <summary>
    /// The raw content in the response.
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// If the query did not work, an error message would be set here.
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// Returns if the query was successful.
    /// </summary>
    public bool Success => string.IsNullOrEmpty(ErrorMessage);

    /// <summary>
    /// Throws when Text is empty or when it deserializes to null, so callers never get a null
    /// result.
    /// </summary>
    public T DeserializeResponseTextAs<T>()
    {
        if (string.IsNullOrEmpty(Text))
        {
            throw new Exception("Text is null or empty");
        }

        var result = JsonHelper.DeserializeObject<T>(Text);
        // A JSON literal "null" also lands here, because deserializing it yields null.
        if (result is null)
        {
            throw new Exception(
                $"ChatResponseBase-Deserialization failed. Original Text: {Text}");
        }

        return result;
    }
}
