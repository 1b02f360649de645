using valdetor.Engine.FilterAndCalculator.Filter;
using System;

namespace valdetor.Engine.Chatbot.OpenAI
{
    /// <summary>
    /// Result of building a filter from a reply. Success stays false until it is set.
    /// </summary>
    public class ValdetorFilterReturn
    {

        public IFilter Filter { get; internal set; }

        /// <summary>
        /// The succes of the operation.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// The error message of the operation
        /// </summary>
        public string ErrorMessage { get; set; }

        public string BlockOperatorName { get; internal set; }

        public Exception? Ex { get; set; }

        /// <summary>
        /// Returns this so callers can write return result.Error(...). Ex is left as it was.
        /// </summary>
        internal ValdetorFilterReturn Error(string message)
        {
            Success = false;
            ErrorMessage = message;
            return this;
        }

        /// <summary>
        /// Mark the operation as failed with a message and an exception.
        /// </summary>
        /// <param name="message">The message of the error.</param>
        /// <param name="ex">The exception of the error.</param>
        /// <returns>This result</returns>
        internal ValdetorFilterReturn Error(string message, Exception ex)
        {
            Success = false;
            ErrorMessage = message;
            Ex = ex;
            return this;
        }
    }
}
