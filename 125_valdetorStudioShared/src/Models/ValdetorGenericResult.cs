using Serilog;

namespace valdetor.Studio.Shared.Models
{
    /// <summary>
    /// Carries a success flag plus either an error text or a typed return value, depending on which
    /// constructor built it.
    /// </summary>
    public class ValdetorGenericResult<T>
    {
        public ValdetorGenericResult(bool success, string error)
        {
            this.IsSuccess = success;
            this.Error = error;
        }

        public ValdetorGenericResult(bool success, T val)
        {
            IsSuccess = success;
            ReturnValue = val;
        }

        public T? ReturnValue { get; set; }

        public bool IsSuccess { get; set; }

        /// <summary>
        /// The getter is private, so callers read the error only through GetMainError.
        /// </summary>
        public string? Error { private get; set; }

        public string GetMainError()
        {
            // A result built without an error text logs an error and returns an empty string
            // instead of null.
            if (Error == null)
            {
                Log.Error("ValdetorGenericResult:GetMainError - Errors == null");
                return string.Empty;
            }
            return Error;
        }

        public ValdetorGenericResult(bool success)
        {
            IsSuccess = success;
        }
    }
}
