using valdetor.Blazor.SimpleComponents.Error;

namespace valdetor.Studio.Shared.Components.Error
{
    /// <summary>
    /// The error boundary the studio's layouts (ValdetorLayout, BlankLayout, MddLayout) wrap their
    /// content in: an exception while rendering that content shows the boundary's error content
    /// instead of ending the circuit.
    /// </summary>
    public class ApplicationErrorComponent : ValdetorErrorBoundary
    {
    }
}
