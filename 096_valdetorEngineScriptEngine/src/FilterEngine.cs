/*
 * Applies an IFilter to a case view and logs how long it took, and creates empty filter lists.
 */
using System.Diagnostics;
using valdetor.IO.Binary;
using valdetor.IO.Xes;
using valdetor.Engine.Model.Super;
using valdetor.Engine.Model;
using valdetor.Engine.FilterAndCalculator.Filter;
using valdetor.Engine.IO.Csv;

namespace valdetor.Engine.ScriptEngine
{
    public class FilterEngine
    {
        
        public static SuperCaseView ApplyFilter(SuperCaseView caseView, IFilter filter)
        {
            var stopWatch = Stopwatch.StartNew();
            // The timing message is logged in finally, so it appears even when the filter throws.
            try
            {
                var result = filter.Filter(caseView);

                return result;
            }
            finally
            {
                Logging.LogInfo($"{stopWatch.ElapsedMilliseconds} ms - Filter Applied()");
            }
        }

        public static SuperFilterList CreateFilterList()
        {
            return new SuperFilterList();
        }
    }


}
