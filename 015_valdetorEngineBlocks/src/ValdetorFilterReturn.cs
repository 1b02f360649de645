/*
 * Holds the result of a filter operation: the filter, the operator name, a success flag and, on
 * failure, a message and an optional exception.
 */
using System;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.Helpers;

namespace valdetor.Engine.Blocks
{
    public class ValdetorFilterReturn
    {
        public IFilter Filter { get; internal set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public string BlockOperatorName { get; internal set; }

        public Exception Ex { get; set; }

        /// <summary>
        /// Marks this result as failed and returns the same instance, so a caller can record the
        /// failure and return the result in one expression.
        /// </summary>
        internal ValdetorFilterReturn Error(string message)
        {
            this.Success = false;
            this.ErrorMessage = message;
            return this;
        }

        internal ValdetorFilterReturn Error(string message, Exception ex)
        {
            this.Success = false;
            this.ErrorMessage = message;
            this.Ex = ex;
            return this;
        }
    }
}
