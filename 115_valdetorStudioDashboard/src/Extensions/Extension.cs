/*
 * Two objects of any types count as equal when their Newtonsoft JSON text matches exactly (ordinal
 * comparison), and reference loops are skipped so cyclic graphs still serialize.
 */
using System;
using Newtonsoft.Json;

namespace valdetor.Studio.Dashboard.Extensions
{
	public static class Extension
	{
		public static bool IsEqualTo<S, T>(this S source, T target)
		{
			var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };

			var sourceJson = JsonConvert.SerializeObject(source, settings);
			var targetJson = JsonConvert.SerializeObject(target, settings);

			return sourceJson.Equals(targetJson, StringComparison.Ordinal);
		}
	}
}
