/*
 * Exception type for the engine with no members of its own; each constructor passes its arguments
 * straight to Exception.
 */
using System;

namespace valdetor.Types
{

    [Serializable]
    public class ValdetorEngineException : Exception
    {
        public ValdetorEngineException() { }
        public ValdetorEngineException(string message) : base(message) { }
        public ValdetorEngineException(string message, Exception innerException) : base(message, innerException) { }
    }
}
