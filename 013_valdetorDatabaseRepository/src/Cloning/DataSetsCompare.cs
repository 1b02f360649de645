/*
 * Collects the reasons two datasets differ. Success comes from the constructor or the caller, and
 * each Add appends a message and sets it to false. ToString puts a newline after each message and
 * returns an empty string when there are none.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace valdetor.DatabaseRepository.Cloning
{
    /// <summary>
    /// Detail records comparing 2 data sets 
    /// can see why data sets don't match
    /// </summary>
    public class DataSetsCompare
    {
        public bool Success { get; set; }

        public List<string> ErrorMessages;

        public DataSetsCompare()
        {
            ErrorMessages = new List<string>();
        }

        public DataSetsCompare(bool success)
        {
            ErrorMessages = new List<string>();
            this.Success = success;
        }

        public void Add(string message)
        {
            ErrorMessages.Add(message);
            this.Success = false;
        }

        public override string ToString()
        {
            var result = new StringBuilder();
            foreach (var error in ErrorMessages)
            {
                result.Append(error);
                result.Append(Environment.NewLine);
            }
            return result.ToString();
        }
    }
}
