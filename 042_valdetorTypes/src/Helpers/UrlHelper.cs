/*
 * Merges query parameters into a URL, keeping existing ones, overwriting matching keys and
 * skipping null values, e.g. ?a=1 plus {a:2, b:null} gives ?a=2.
 */
using System.Web;

namespace valdetor.Types.Helpers
{
	public static class UrlHelper
	{
		public static Uri AddQueryParams(string baseAddress, Dictionary<string, string> queryParams)
		{
			UriBuilder uriBuilder = new UriBuilder(baseAddress);
			var query = HttpUtility.ParseQueryString(uriBuilder.Query);

			foreach (var param in queryParams)
			{
				if(param.Value != null)
					query[param.Key] = param.Value;
			}

			uriBuilder.Query = query.ToString();
			return uriBuilder.Uri;
		}
	}
}
