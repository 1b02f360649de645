namespace valdetor.Shared.Exceptions;

/// <summary>
/// An error whose message is meant for the user: MessageService shows it as it is, where other
/// exceptions without a message get the generic one.
/// </summary>
public class ValdetorException : Exception
{
    public ValdetorException(string message) : base(message)
    {
    }

    public ValdetorException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
