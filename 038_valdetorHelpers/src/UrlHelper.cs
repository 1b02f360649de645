/*
 * Ensures a URL string ends with a slash, and returns null for blank input.
 */
using System.Diagnostics.CodeAnalysis;

namespace valdetor.Helpers
{
    public static class UrlHelper
    {
        #region Public Methods

        /// <summary>
        /// RefineUrl: ensures that there is '/' at the end
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        [return: NotNullIfNotNull("url")]
        public static string RefineUrl(string url)
        {
            // Also catches the empty string, which the last-character index below would otherwise
            // fail on.
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            string url1 = url;
            // For example, "api" becomes "api/", while "api/" is returned unchanged.
            if (url1[url1.Length - 1] != '/')
            {
                url1 += "/";
            }
            return url1;
        }

        #endregion Public Methods
    }
}
