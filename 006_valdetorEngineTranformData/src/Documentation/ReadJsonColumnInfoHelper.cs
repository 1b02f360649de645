using System;
using System.Collections.Generic;

namespace valdetor.Engine.TranformData.Documentation
{
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.IO;

    public class ReadJsonColumnInfoHelper
    {
        /// <summary>
        /// Reads a JSON file and deserializes it into a list of ColumnInfo objects.
        /// </summary>
        /// <param name="jsonFile">The path to the JSON file.</param>
        /// <returns>A list of ColumnInfo objects.</returns>
        public static List<ColumnInfo> ReadJsonFile(string jsonFile)
        {
            string jsonText = File.ReadAllText(jsonFile);

            // Expects a top-level JSON array. Empty text or a literal null gives null, and
            // malformed JSON throws.
            List<ColumnInfo> tableColumns = JsonConvert.DeserializeObject<List<ColumnInfo>>(jsonText);

            // Null becomes an exception so callers always get a list. An empty array [] passes and
            // yields an empty list.
            if (tableColumns == null)
            {
                throw new ArgumentException("Invalid JSON");
            }

            return tableColumns;
        }
    }
}
