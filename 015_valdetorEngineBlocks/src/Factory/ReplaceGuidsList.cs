/*
 * Maps original GUIDs to freshly generated ones, creating each replacement on first request and
 * reusing it afterwards.
 */
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Blocks.Factory
{
	public class ReplaceGuidsList
	{
		public Dictionary<Guid, Guid> ReplaceList { get; set; }
		public ReplaceGuidsList()
		{
			this.ReplaceList = new Dictionary<Guid, Guid>();
		}

		/// <summary>
		/// Repeated calls with one original return the same new Guid.
		/// </summary>
		public Guid GetReplaceGuid(Guid originalGuid)
		{
			if (this.ReplaceList.ContainsKey(originalGuid))
			{
				return this.ReplaceList[originalGuid];
			}

			Guid newGuid = System.Guid.NewGuid();
			this.ReplaceList.Add(originalGuid, newGuid);

			return newGuid;
		}
	}
}
