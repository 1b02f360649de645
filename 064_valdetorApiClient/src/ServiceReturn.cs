namespace valdetor.Api.Client;

/// <summary>
/// The result of an API client call: its outcome and, when it failed, the error text.
/// </summary>
public class ServiceReturn
{
    public ValdetorApiResult Result { get; }

    public string? ErrorMessage { get; }

    public ServiceReturn(ValdetorApiResult result, string? errorMessage = null)
    {
        Result = result;
        ErrorMessage = errorMessage;
    }
}

/// <summary>
/// A ServiceReturn that also carries the value the call returned (default when it failed).
/// </summary>
public class ServiceReturn<T> : ServiceReturn
{
    public T? Value { get; }

    public ServiceReturn(T? value, ValdetorApiResult result) : base(result)
    {
        Value = value;
    }

    public ServiceReturn(ValdetorApiResult result, string? errorMessage) : base(result, errorMessage)
    {
    }
}
