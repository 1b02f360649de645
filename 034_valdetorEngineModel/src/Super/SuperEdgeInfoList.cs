/*
 * Keeps edge details in a plain list and finds them by activity-name pair, returning the first
 * match.
 */
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.Model.Super
{
    public sealed class SuperEdgeInfoList
    {
        private readonly List<SuperEdgeInfo> _edgeInfoList;

        public SuperEdgeInfoList()
        {
            _edgeInfoList = new List<SuperEdgeInfo>();
        }

        public SuperEdgeInfo FindEdgeInfo(string activityName1, string activityName2)
        {
            // The lookup is directional, so (A, B) never matches an entry stored as (B, A). A null
            // name returns null.
            if (activityName1 == null || activityName2 == null)
                return null;

            return _edgeInfoList.Where(p => p.ActivityName1 == activityName1 && p.ActivityName2 == activityName2).FirstOrDefault();
        }

        public void Clear()
        {
            _edgeInfoList.Clear();
        }

        public void AddEdgeInfo(SuperEdgeInfo edgeInfo)
        {
            _edgeInfoList.Add(edgeInfo);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<SuperEdgeInfo> GetList()
        {
            return _edgeInfoList;
        }
    }
}
