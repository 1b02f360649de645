using System.Diagnostics.CodeAnalysis;

namespace valdetor.Engine.StudioApi
{
    public static class UrlHelper
    {
        [return: NotNullIfNotNull(nameof(url))]
        public static string RefineUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }

            var result = url;
            if (result[^1] != '/')
            {
                result += '/';
            }

            return result;
        }
    }
}
