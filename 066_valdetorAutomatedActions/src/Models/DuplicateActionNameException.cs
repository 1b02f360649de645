/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception.
 */
namespace valdetor.AutomatedActions.Models;

public class DuplicateActionNameException : Exception
{
    public DuplicateActionNameException() : base()
    {
    }

    public DuplicateActionNameException(string message) : base(message)
    {
    }

    public DuplicateActionNameException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
