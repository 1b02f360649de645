/*
 * Wraps the status code, content and headers of an HTTP reply; because the members are required,
 * callers must set them in an initializer even when using the constructor.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace valdetor.Email.Models;

public class EmailServiceResponse
{
    public EmailServiceResponse(
        HttpStatusCode statusCode,
        HttpContent body,
        HttpResponseHeaders headers)
    {
        StatusCode = statusCode;
        Body = body;
        Headers = headers;
    }

    public required HttpStatusCode StatusCode { get; set; }
    public required HttpContent Body { get; set; }
    public required HttpResponseHeaders Headers { get; set; }
}
