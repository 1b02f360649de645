/*
 * Defines an exception type holding just a message string, which is handed to the System.Exception
 * base.
 */
namespace valdetor.Engine.EnrichmentAPI;

public class EnrichmentWarningException : System.Exception
{
    public EnrichmentWarningException(string message)
        : base(message)
    { }
}
