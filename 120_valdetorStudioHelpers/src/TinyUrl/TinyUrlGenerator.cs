/*
 * Builds studio links and stores their full query in the database, so that a short link carrying
 * only a tinyid can be resolved later. The instance methods assemble a parameter dictionary (type,
 * sourcetag and the caller's lowercased tags). They hand it to a private builder that adds a
 * target key, saves a TblTinyUrl row under the creating user, and returns the site authority plus
 * path with just the new record id. The static methods build direct navigate links without storing
 * anything, and read parameters back into TinyUrlSettings from a stored row or a raw URL's query.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using Microsoft.AspNetCore.WebUtilities;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace valdetor.Studio.Helpers.TinyUrl
{
    public class TinyUrlGenerator
    {
        /// <summary>
        /// Written as CreatedBy on every row this instance saves.
        /// </summary>
        private readonly Guid CreatedByUserId;
        private readonly ValdetorDatabase Database;

        public TinyUrlGenerator(Guid createdByUserId, ValdetorDatabase database)
        {
            CreatedByUserId = createdByUserId;
            Database = database;
        }

        /// <summary>
        /// Produces a stored short link to the viewer page. The extra keys IsPrivate and
        /// TimeoutMinutes keep their capitals, which still match the settings properties because
        /// reading back ignores case.
        /// </summary>
        public async Task<string> GenerateDashboardViewerLink(string baseUrl, Guid dashboardId, bool isPrivate = true, int? timeoutMinutes = null)
        {
            var queryTags = new Dictionary<string, string>
            {
                {"type", "dashboard" },
                {"dashboardid", dashboardId.ToString() },
                { "sourcetag", ETinyUrlSourceType.usercopied.ToString() }
            };
            if (isPrivate)
            {
                queryTags.Add("IsPrivate", bool.TrueString);
            }

            if (timeoutMinutes != null)
            {
                // Stored as text; TinyUrlSettings.TimeoutMinutes is a string, so no number parsing
                // happens on read-back.
                queryTags.Add("TimeoutMinutes", $"{timeoutMinutes.Value}");
            }

            return await GenerateTinyUrlAsync(baseUrl, "viewer", queryTags);
        }

        /// <summary>
        /// Awaits the database insert; it mirrors GenerateTinyLink except for that call.
        /// </summary>
        public async Task<string> GenerateTinyLinkAsync(string baseUrl, string type, ETinyUrlSourceType source, Dictionary<string, string> queryTags, bool isShared = false)
        {
            // The chosen word is both the URL path and, later, the target parameter value.
            var targetUrl = isShared ? "share" : "navigate"; // share for sharing of URL, navigate for internal generation
            var parameters = new Dictionary<string, string>
            {
                { "type", type.ToLower() },
                { "sourcetag", source.ToString() }
            };
            if (queryTags != null)
            {
                foreach (var tag in queryTags)
                {
                    // Keys are lowercased before adding, so a tag named Type or SourceTag, or two
                    // tags that differ only by case, collide with an existing key and Add throws.
                    parameters.Add(tag.Key.ToLower(), tag.Value);
                }
            }
            return await GenerateTinyUrlAsync(baseUrl, targetUrl, parameters);
        }

        public string GenerateTinyLink(string baseUrl, string type, ETinyUrlSourceType source, Dictionary<string, string> queryTags, bool isShared = false)
        {
            var targetUrl = isShared ? "share" : "navigate"; // share for sharing of URL, navigate for internal generation
            var parameters = new Dictionary<string, string>
            {
                { "type", type.ToLower() },
                { "sourcetag", source.ToString() }
            };
            if (queryTags != null)
            {
                foreach (var tag in queryTags)
                {
                    parameters.Add(tag.Key.ToLower(), tag.Value);
                }
            }
            return GenerateTinyUrl(baseUrl, targetUrl, parameters);
        }

        /// <summary>
        /// Mutates the caller's dictionary by adding target, so passing the same dictionary twice
        /// makes the second Add throw.
        /// </summary>
        private async Task<string> GenerateTinyUrlAsync(string baseUrl, string relativePath, Dictionary<string, string> parameters)
        {
            // Keeps only scheme, host and port; any path or query on baseUrl is dropped, so every
            // link hangs off the site root.
            var authority = new Uri(baseUrl).GetLeftPart(UriPartial.Authority);
            // The relative path replaces the root path, giving for example authority + "/viewer".
            var baseUri = new Uri(new Uri(authority), relativePath);
            if (parameters != null)
            {
                parameters.Add("target", relativePath);
            }
            // This full URL, with every parameter escaped into the query, is what gets stored; it
            // is not what the caller receives.
            var uri = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, parameters));

            var tinyUrlId = Guid.NewGuid();
            // Rows expire 365 days after creation, in UTC.
            var tinyUrl = new TblTinyUrl 
            {
                TinyUrlId = tinyUrlId,
                CreatedBy = CreatedByUserId,
                DateCreated = DateTime.UtcNow,
                ExpiryDate = DateTime.UtcNow.AddDays(365),
                Url = uri.AbsoluteUri,
                UrlParameters = JsonSerializer.Serialize(parameters)
            };

            var record = await Database.TinyUrls.AddTinyUrlAsync(tinyUrl);
            // A failed insert yields an empty string rather than an exception, so callers must
            // check for it.
            if (record == null)
            {
                return String.Empty;
            }

            // The returned link carries only the record id under tinyid; the other parameters are
            // recovered from the saved row.
            var imageUrl = new Dictionary<string, string>
            {
                { "tinyid", record.TinyUrlId.ToString() }
            };
            var uri2 = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, imageUrl));

            return uri2.AbsoluteUri;
        }

        /// <summary>
        /// Same steps as GenerateTinyUrlAsync but with the blocking AddTinyUrl call.
        /// </summary>
        private string GenerateTinyUrl(string baseUrl, string relativePath, Dictionary<string, string> parameters)
        {
            var authority = new Uri(baseUrl).GetLeftPart(UriPartial.Authority);
            var authorityUri = new Uri(authority);
            var baseUri = new Uri(authorityUri, relativePath);
            if (parameters != null)
            {
                parameters.Add("target", relativePath);
            }
            var uri = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, parameters));

            var tinyUrlId = Guid.NewGuid();
            var tinyUrl = new TblTinyUrl
            {
                TinyUrlId = tinyUrlId,
                CreatedBy = CreatedByUserId,
                DateCreated = DateTime.UtcNow,
                ExpiryDate = DateTime.UtcNow.AddDays(365),
                Url = uri.AbsoluteUri,
                UrlParameters = JsonSerializer.Serialize(parameters)
            };

            var record = Database.TinyUrls.AddTinyUrl(tinyUrl);
            if (record == null)
            {
                return String.Empty;
            }

            var imageUrl = new Dictionary<string, string>
            {
                { "tinyid", record.TinyUrlId.ToString() }
            };
            var uri2 = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, imageUrl));

            return uri2.AbsoluteUri;
        }
        // Internal Urls are generated cross renovations and should always come directly off the base url
        public static string GenerateInternalLink(string baseUrl, string type, ETinyUrlSourceType source, Dictionary<string, string> queryTags)
        {
            // Unlike the stored links, nothing is saved: all parameters travel in the returned URL
            // itself, under the root navigate path.
            var authorityUri = new Uri(new Uri(baseUrl).GetLeftPart(UriPartial.Authority));
            var baseUri = new Uri(authorityUri, "navigate");
            var parameters = new Dictionary<string, string>
            {
                { "type", type.ToLower() },
                { "sourcetag", source.ToString() }
            };
            if (queryTags != null)
            {
                foreach (var tag in queryTags)
                {
                    // As in GenerateTinyLinkAsync, a tag that lowercases to type or sourcetag
                    // makes Add throw.
                    parameters.Add(tag.Key.ToLower(), tag.Value);
                }
            }
            var uri = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, parameters));

            return uri.AbsoluteUri;
        }

        public static string GenerateInternalRefreshLink(string redirectUrl, Guid tenantId, Guid projectId)
        {
            var authorityUri = new Uri(new Uri(redirectUrl).GetLeftPart(UriPartial.Authority));
            var baseUri = new Uri(authorityUri, "navigate");
            // The whole redirectUrl is passed as one query value; AddQueryString escapes it, so
            // its own query survives as a single parameter.
            var parameters = new Dictionary<string, string>
            {
                { "type", "redirect" },
                { "redirectUrl", redirectUrl },
                { "tenantId", tenantId.ToString() },
                { "projectId", projectId.ToString() },
                { "sourcetag", ETinyUrlSourceType.studiogenerated.ToString() }
            };
            
            var uri = new Uri(QueryHelpers.AddQueryString(baseUri.AbsoluteUri, parameters));

            return uri.AbsoluteUri;
        }

        public static TinyUrlSettings GetParameterFromTinyUrl(TblTinyUrl tinyUrl)
        {
            if (tinyUrl == null)
            {
                return null;
            }
            // Case-insensitive matching lets stored keys such as dashboardid or IsPrivate fill
            // DashboardId and IsPrivate; keys without a property, such as target, are skipped.
            var settings = JsonSerializer.Deserialize<TinyUrlSettings>(tinyUrl.UrlParameters, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });
            return settings;
        }

        /// <summary>
        /// Reads settings straight from a URL's query, the path used when a link carries its
        /// parameters rather than a tinyid.
        /// </summary>
        public static TinyUrlSettings GetParameterFromRawUrl(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }
            var collection = QueryHelpers.ParseQuery(uri.Query);
            // Repeated keys become one comma-joined string, which then fails to parse into a Guid
            // property.
            var queryDictionary = collection.ToDictionary(k => { return k.Key; }, k => { return k.Value.ToString(); });
            var jsonstring = JsonSerializer.Serialize(queryDictionary);
            // Round-trips through JSON so the same case-insensitive name matching used for stored
            // rows applies here; a Guid value that does not parse makes Deserialize throw.
            var settings = JsonSerializer.Deserialize<TinyUrlSettings>(jsonstring, new JsonSerializerOptions() { PropertyNameCaseInsensitive = true });

            return settings;
        }
    }

    /// <summary>
    /// Absent Guid keys stay Guid.Empty and absent strings stay null, so callers tell missing
    /// values from present ones by those defaults.
    /// </summary>
    public class TinyUrlSettings
    {
        public Guid AnalysisId { get; set; }
        public Guid BlockId { get; set; }
        public Guid DashboardId { get; set; }
        public Guid TenantId { get; set; }
        public Guid ProjectId { get; set; }
        public Guid TinyId { get; set; }
        public Guid InvestigationId { get; set; }
        public Guid EnrichmentId { get; set; }
        public Guid EnrichmentNotebookId { get; set; }
        public string CaseId { get; set; }
        public string SourceTag { get; set; }
        public string Type { get; set; }
        public string RedirectUrl { get; set; }
        public string ScreenShotUrl { get; set; }
        public string Tab { get; set; }
        public string IsPrivate { get; set; }
        public string TimeoutMinutes { get; set; }
    }
}
