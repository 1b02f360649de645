using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.WebUtilities;

namespace valdetor.Studio.Shared.Extensions
{
	public static class NavigationManagerExtensions
	{
		/// <summary>
		/// The query string of the current address as name to value (names compared without case;
		/// a name given twice keeps its first value).
		/// </summary>
		public static Dictionary<string, string> GetQueryStrings(this NavigationManager navigationManager)
		{
			var query = QueryHelpers.ParseQuery(new Uri(navigationManager.Uri).Query);
			return query.ToDictionary(q => q.Key, q => q.Value.FirstOrDefault(), StringComparer.OrdinalIgnoreCase);
		}
	}
}
