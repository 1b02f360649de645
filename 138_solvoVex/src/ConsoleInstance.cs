/*
 * Plain settings record: a name, an interval in seconds, an application path, arguments and SQL
 * trigger text.
 */
namespace solvoVex
{
    public class ConsoleInstance
    {
		public string Name { get; set; }

		public int FrequencySeconds { get; set; }

		public string ApplicationPath { get; set; }

		public string Arguments { get; set; }

		public string SqlTrigger { get; set; }
	}
}
