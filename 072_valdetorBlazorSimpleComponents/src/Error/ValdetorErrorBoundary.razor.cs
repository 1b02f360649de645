/*
 * Subclasses the framework ErrorBoundary without adding or changing any behavior.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Blazor.SimpleComponents.Error;

public class ValdetorErrorBoundary : ErrorBoundary
{}
