namespace valdetor.SolutionIO.Helpers
{
    public class CopiedNameGenerator
    {
        /// <summary>
        /// Null or empty is returned as given; other names are trimmed, and matching is
        /// case-sensitive. Example: with "Report" and "Report - Copy" taken, "Report" gives "Report
        /// - Copy 2". "Report - Copy 3" reduces to the base "Report" first.
        /// </summary>
        public static string Generate(string name, IEnumerable<string> existingNames)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Trim any whitespace from the ends
            name = name.Trim();

            // If the name doesn't exist in the list of existing names, return it
            if (!existingNames.Any(n => n.Equals(name)))
            {
                return name;
            }

            // Otherwise, look for " - Copy" in the name, and remove it and everything after it
            var index = 1;

            if(name.Split(" - Copy").Length > 0)
            {
                name = name.Split(" - Copy")[0];
            }

            var newName = name + " - Copy";

            // If " - Copy" name still exists, increment the index and append it to the end
            while (existingNames.Any(n => n.Equals(newName)))
            {
                // Numbering starts at 2, since the plain " - Copy" counts as the first copy.
                index++;
                newName = $"{name} - Copy {index}";
            }

            return newName;
        }
    }
}
