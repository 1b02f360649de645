/*
 * Wraps a ChunkingCookieManager and prefixes every cookie name with a version string and the
 * request host. Reads, writes and deletes all pass through the same renaming, so they address the
 * same stored name. Cookies written under one version value are not found once a different version
 * is used.
 */
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;

namespace valdetor.Blazor.Configuration;

public class ValdetorCookieManager : ICookieManager
{
    private readonly ICookieManager _cookieManager;
            
    /// <summary>
    /// A null version adds nothing to the name, because string concatenation treats null as empty.
    /// </summary>
    private readonly string cookieVersion;

    
    public ValdetorCookieManager(string cookieVersion)
    {
        // The "chunking cookie manager" can be replaced with any "CookieManager" from our LIB as per your requirement.
        // For example: we can use the "CookieManager" or a "custom cookie manager".
        _cookieManager = new ChunkingCookieManager();
        this.cookieVersion = cookieVersion;
    }

    public string GetRequestCookie(HttpContext context, string cookieName)
    {
        cookieName = EditIfRequired(context, cookieName, cookieVersion);
        return _cookieManager.GetRequestCookie(context, cookieName);
    }

    public void AppendResponseCookie(HttpContext context, string cookieName, string value, CookieOptions options)
    {
        cookieName = EditIfRequired(context, cookieName, cookieVersion);
        _cookieManager.AppendResponseCookie(context, cookieName, value, options);
    }

    public void DeleteCookie(HttpContext context, string cookieName, CookieOptions options)
    {
        cookieName = EditIfRequired(context, cookieName, cookieVersion);
        _cookieManager.DeleteCookie(context, cookieName, options);
    }

    /// <summary>
    /// For example, version "v2", host localhost and name Auth give "v2localhostAuth".
    /// Request.Host.Host excludes the port, so names differ by host but not by port.
    /// </summary>
    private static string EditIfRequired(HttpContext context, string cookieName, string cookieVersion)
    {
        var host = context.Request.Host.Host;

        cookieName = cookieVersion + host + cookieName;

        return cookieName;
    }
}
