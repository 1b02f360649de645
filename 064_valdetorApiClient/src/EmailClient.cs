/*
 * Sends email by posting to the Send endpoint of an Email API with HTTP basic authentication,
 * through one RestClient built per instance. Public methods check arguments and pass either file
 * paths or in-memory attachments to one of two SendInternal overloads. Those overloads build the
 * multipart request and map the response to a ServiceReturn. Credentials come either from the call
 * or from those stored by the three-argument constructor.
 */
using valdetor.Api.Dto;
using RestSharp;
using RestSharp.Authenticators;
using valdetor.Engine.Email.Models;
using valdetor.SuperLogging;

namespace valdetor.Api.Client
{
    public class EmailClient
    {
        private readonly string _baseURL;
        private readonly string _username;
        private readonly string _password;

        private readonly RestSharp.RestClient _restClient;

        public EmailClient(string baseURL)
        {
            ArgumentException.ThrowIfNullOrEmpty(baseURL);
            // The Email segment is appended here, so a base ending in /api becomes /api/Email and
            // requests go to /api/Email/Send.
            _baseURL = baseURL + "/Email";
            _restClient = new RestClient(_baseURL);
        }

        /// <summary>
        /// Only this constructor stores credentials; instances made from the base URL alone throw
        /// ArgumentException from the overloads that use the stored values.
        /// </summary>
        public EmailClient(string baseURL, string username, string password) : this(baseURL)
        {
            _username = username;
            _password = password;
        }

        /// <summary>
        /// Method to send email
        /// About files input parameter: if files set to null ir set to empty collection then no attachments No exception is thrown
        /// </summary>
        public async Task<ServiceReturn> Send(SendEmailRequest request, string username, string password, string[]? filePaths = null)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentException.ThrowIfNullOrEmpty(username);
            ArgumentException.ThrowIfNullOrEmpty(password);

            return await SendInternal(request, username, password, filePaths);
        }

        public async Task<ServiceReturn> SendWithAttachments(SendEmailRequest request, string username, string password, EmailAttachment[]? attachments)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentException.ThrowIfNullOrEmpty(username);
            ArgumentException.ThrowIfNullOrEmpty(password);

            return await SendInternal(request, username, password, attachments);
        }
        
        /// <summary>
        /// About files input parameter
        /// if files set to null ir set to empty collection then no attachments No exception is thrown
        /// </summary>
        public async Task<ServiceReturn> Send(SendEmailRequest request, string[]? filePaths = null)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentException.ThrowIfNullOrEmpty(_username);
            ArgumentException.ThrowIfNullOrEmpty(_password);

            return await SendInternal(request, _username, _password, filePaths);
        }

        public async Task<ServiceReturn> SendWithAttachments(SendEmailRequest request, EmailAttachment[]? attachments)
        {
            ArgumentNullException.ThrowIfNull(request);
            ArgumentException.ThrowIfNullOrEmpty(_username);
            ArgumentException.ThrowIfNullOrEmpty(_password);

            return await SendInternal(request, _username, _password, attachments);
        }
        /// <summary>
        /// Sends the request's public properties as form parameters through AddObject, then reads
        /// each file path fully into memory and attaches it under the files field with just its
        /// file name. A missing or unreadable path throws out of Send, since nothing here catches
        /// it.
        /// </summary>
        private async Task<ServiceReturn> SendInternal(SendEmailRequest request, string username, string password, string[]? filePaths = null)
        {
            var restRequest = new RestRequest("Send", Method.Post);
            
            restRequest.Authenticator = new HttpBasicAuthenticator(username, password);
            restRequest.AddObject(request);

            if (filePaths != null && filePaths.Any())
            {
                foreach (var filePath in filePaths)
                {
                    // FileShare.ReadWrite lets the file be read even while another process has it
                    // open for writing.
                    using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var memoryStream = new MemoryStream())
                    {
                        stream.CopyTo(memoryStream);
                        var fileBytes = memoryStream.ToArray();
                        restRequest.AddFile("files", fileBytes, Path.GetFileName(filePath));
                    }
                }
            }

            var response = await _restClient.ExecuteAsync(restRequest);
            if (response.IsSuccessful)
                return new ServiceReturn(ValdetorApiResult.Ok);

            // The message falls back in order: RestSharp's error message, the inner exception's
            // message, the exception's own message, then a fixed text.
            return new ServiceReturn(ValdetorApiResult.Error,
                response.ErrorMessage ??
                response.ErrorException?.InnerException?.Message ??
                response.ErrorException?.Message ?? "Couldn't successfully call the Email API");
        }

        /// <summary>
        /// Unlike the path-based overload, this one adds only HtmlContent, Subject and ToEmails as
        /// form fields, one ToEmails field per address, so other request properties are not sent.
        /// </summary>
        private async Task<ServiceReturn> SendInternal(SendEmailRequest request, string username, string password, EmailAttachment[]? attachments)
        {
            var restRequest = new RestRequest("Send", Method.Post)
            {
                Authenticator = new HttpBasicAuthenticator(username, password)
            };

            restRequest.AddParameter("HtmlContent", request.HtmlContent, ParameterType.GetOrPost);
            restRequest.AddParameter("Subject", request.Subject, ParameterType.GetOrPost);
            // A null or empty ToEmails list adds no recipient fields.
            if (request.ToEmails?.Any() == true)
            {
                foreach (var value in request.ToEmails)
                {
                            restRequest.AddParameter("ToEmails", value, ParameterType.GetOrPost);
                }
            }

            if (attachments != null && attachments.Any())
            {
                foreach (var attachment in attachments)
                {
                    // Attachments missing either data or a file name are skipped without any
                    // error.
                    if (attachment.Data != null && attachment.Filename != null)
                    {
                        restRequest.AddFile("files", attachment.Data, attachment.Filename);
                    }
                }
            }
            var response = await _restClient.ExecuteAsync(restRequest);
            if (response.IsSuccessful)
                return new ServiceReturn(ValdetorApiResult.Ok);

            return new ServiceReturn(ValdetorApiResult.Error,
                response.ErrorMessage ??
                response.ErrorException?.InnerException?.Message ??
                response.ErrorException?.Message ?? "Couldn't successfully call the Email API");
        }
    }
}
