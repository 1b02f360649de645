/*
 * Declares the data shapes of a process map layout, where each node carries an activity name, an
 * optional cache index and X/Y coordinates. CreateMap returns a container whose NodeLayoutList is
 * a new ten-element array with every entry still null.
 */
using valdetor.Engine.Model.Super;
using valdetor.Engine.Types;
using valdetor.Types;

namespace valdetor.Engine.Algorithm {
    public class ProcessMapV3
    {
        #region private properties

        #endregion
        #region public methods
        public ProcessMapV3Data CreateMap(SuperCaseView caseView)
        {
            var retVal = new ProcessMapV3Data() {
                NodeLayoutList = new ProcessMapV3NodeLayout[10]
            };
            return retVal;
        }

        #endregion
    }
    public class ProcessMapV3Data
    {
        public ProcessMapV3NodeLayout[] NodeLayoutList { get; set; }
    }
    public class ProcessMapV3NodeLayout
    {
        public string ActivityName { get; set; }
        public int? ActivityCacheIndex { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }
}
