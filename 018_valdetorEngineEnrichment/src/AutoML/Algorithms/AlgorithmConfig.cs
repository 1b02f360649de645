using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Enrichment.AutoML.Algorithms
{
    /// <summary>
    /// Configuration parameters for an AutoML algorithm
    /// </summary>
    public class AlgorithmConfig
    {
        /// <summary>
        /// Algorithm-specific hyperparameters
        /// </summary>
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Gets a parameter value with type conversion
        /// </summary>
        public T Get<T>(string key, T defaultValue = default)
        {
            // A missing key returns the caller's default without any conversion.
            if (!Parameters.TryGetValue(key, out var value))
                return defaultValue;

            // A value already of type T is returned as is, with no conversion.
            if (value is T typedValue)
                return typedValue;

            try
            {
                // Converts between compatible types, so a stored long 50 becomes int 50 and a
                // double becomes an int. String parsing uses the current culture.
                return (T)System.Convert.ChangeType(value, typeof(T));
            }
            catch
            {
                // Values that cannot be converted fall back to the default instead of throwing. A
                // bad value silently becomes the default.
                return defaultValue;
            }
        }

        /// <summary>
        /// Sets a parameter value
        /// </summary>
        public void Set(string key, object value)
        {
            // Overwrites any existing value for the key.
            Parameters[key] = value;
        }

        /// <summary>
        /// String representation for logging
        /// </summary>
        public override string ToString()
        {
            // Pairs appear in dictionary enumeration order, joined by ", ", for example
            // "NumberOfLeaves=20, LearningRate=0.2".
            var paramStr = string.Join(", ", Parameters.Select(kvp => $"{kvp.Key}={kvp.Value}"));
            return $"{paramStr}";
        }
    }
}
