/*
 * Holds a success flag, error text, an optional exception, a block operator name and a calculator
 * object. Success stays false until it is set, and each Error overload records the failure on this
 * same instance and returns it for chaining.
 */
using System;

namespace valdetor.Engine.Blocks
{
    public class ValdetorCalculatorReturn
    {
        public bool Success { get; internal set; }
        public string ErrorMessage { get; internal set; }
        public Exception Ex { get; private set; }
        public string BlockOperatorName { get; internal set; }

        public object Calculator { get; internal set; }

        internal ValdetorCalculatorReturn Error(string errorMessage)
        {
            ErrorMessage = errorMessage;
            Success = false;
            return this;
        }

        internal ValdetorCalculatorReturn Error(string message, Exception ex)
        {
            Success = false;
            ErrorMessage = message;
            Ex = ex;
            return this;
        }
    }
}
