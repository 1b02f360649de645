/*
 * Result of a CSV load: the table plus a growing list of failed line indices.
 */
using System.Collections.Generic;
using System.Data;

namespace valdetor.Engine.IO.Csv
{
    public class LoadCsvReturn
    {
        public List<int> ErrorLines { get; } = new List<int>();
        public DataTable DataTable { get; set; }

		internal void AddErrorLine(int lineIndex)
		{
			ErrorLines.Add(lineIndex);
		}
	}
}
