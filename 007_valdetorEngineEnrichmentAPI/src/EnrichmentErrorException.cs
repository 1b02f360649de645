/*
 * Defines an exception type that carries only a message, passed unchanged to System.Exception.
 */
namespace valdetor.Engine.EnrichmentAPI;

public class EnrichmentErrorException : System.Exception
{
    public EnrichmentErrorException(string message)
        : base(message)
    { }
}
