/*
 * Wraps the status code, content and headers of an HTTP response so IEmailService methods can
 * return them together as one result.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace valdetor.Engine.Email.Models
{
    public class EmailServiceResponse
    {
        /// <summary>
        /// SetsRequiredMembers lets callers use this constructor without an object initializer,
        /// even though StatusCode is marked required.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SetsRequiredMembers]
        public EmailServiceResponse(HttpStatusCode statusCode, HttpContent body, HttpResponseHeaders headers)
        {
            StatusCode = statusCode;
            Body = body;
            Headers = headers;
        }

        public required HttpStatusCode StatusCode
        {
            get;
            set;
        }

        public HttpContent Body
        {
            get;
            set;
        }

        public HttpResponseHeaders Headers
        {
            get;
            set;
        }
    }
}
