/*
 * Describes one activity of a standard: the Name it is matched on, its label, its expected
 * position and its flags.
 */
namespace valdetor.Engine.Standards
{
    /// <summary>
    /// For Internal Standards support only
    /// </summary>
    public class ValdetorActivity
    {
        public ValdetorActivity()
        {
            // Starts empty so activities that never set it expose an empty array instead of null.
            RequiredAttributes = new string[] { };
        }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public int ExpectedOrder { get; set; }

        public bool IsCalculated { get; set; }

        public string[] RequiredAttributes { get; set; }

        public bool IsMandatory { get; set; }

        public bool Hidden { get; set; }
    }
}
