/*
 * Holds a selector's result: the selected value, a dictionary of extra display options, and
 * separate warning and error flags, each with its own message.
 */
using System.Collections.Generic;

namespace valdetor.Engine.Blocks.Selectors
{
    public class SelectorOutput
    {
        public SelectorOutput()
        {
            ExtraOptions = new Dictionary<string, object>();
        }

        public SelectorOutput(object output, Dictionary<string, object> extraOptions)
        {
            OutputValue = output;
            ExtraOptions = extraOptions;
            // A null dictionary is replaced with an empty one, so both constructors leave
            // ExtraOptions non-null.
            ExtraOptions ??= new Dictionary<string, object>();
        }
        public object OutputValue { get; set; }
        public Dictionary<string, object> ExtraOptions { get; set; }

        public bool HasWarning { get; set; }

        public string WarningMessage { get; set; }

        public bool HasError { get; set; }

        public string ErrorMessage { get; set; }
    }
}
