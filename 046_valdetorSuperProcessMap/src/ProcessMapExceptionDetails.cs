/*
 * Record carrying an error message, the exception, and a node-and-edge debug snapshot.
 */
using System;

namespace valdetor.Super.ProcessMap
{
    public record ProcessMapExceptionDetails
    {
        public string ErrorMessage { get; set; }
        public Exception Exception { get; set; }
        public ProcessMapLayoutDebugInformation NodeEdgeDebugInformation { get; set; }
    }
}
