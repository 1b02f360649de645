using System;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    /// <summary>
    /// Exception thrown when a filter or operator encounters a fatal error that prevents execution.
    /// This exception will stop pipeline execution and block downstream nodes.
    /// </summary>
    public class FilterErrorException : Exception
    {
        public FilterErrorException(string message) : base(message)
        {
        }
    }
}
