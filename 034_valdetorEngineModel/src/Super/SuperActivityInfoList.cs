namespace valdetor.Engine.Model.Super
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Implements a list of Super Activity Info objects, which are used to provide information about an activity. This class is used when Super Activity Info information
    /// is provided by  the calling procedure and is normally not used under normal circumstances.
    /// </summary>
    public sealed class SuperActivityInfoList
    {
        private readonly List<SuperActivityInfo> _activityInfoList;

        /// <summary>
        /// Initializes a new instance of the <see cref="SuperActivityInfoList" /> class.
        /// </summary>
        public SuperActivityInfoList()
        {
            _activityInfoList = new List<SuperActivityInfo>();
        }

        /// <summary>
        /// Gets the activity information using an activity name.
        /// </summary>
        /// <param name="activityName">Name of the activity.</param>
        /// <returns>If no information is found, null is returned.</returns>
        public SuperActivityInfo FindInfo(string activityName)
        {
            if (activityName == null)
            {
                return null;
            }
            else
            {
                // Names are compared ordinally with case sensitivity, and the first match in
                // insertion order wins when names repeat.
                return _activityInfoList.Where(p => p.ActivityName == activityName).FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds the information from a display name.
        /// </summary>
        /// <param name="activityDisplayName">Display name of the activity.</param>
        /// <returns>Either null or a Super Activity Info object.</returns>
        public SuperActivityInfo FindInfoFromDisplayName(string activityDisplayName)
        {
            if (activityDisplayName == null)
            {
                return null;
            }
            else
            {
                // Display names are not required to be unique; the earliest added entry is
                // returned.
                return _activityInfoList.Where(p => p.DisplayName == activityDisplayName).FirstOrDefault();
            }
        }

        /// <summary>
        /// Clears the info list. This will remove all of the objects from the list.
        /// </summary>
        public void Clear()
        {
            _activityInfoList.Clear();
        }

        /// <summary>
        /// Adds the information in a Super Activity Info object.
        /// </summary>
        /// <param name="activityInfo">The activity information.</param>
        public void AddInfo(SuperActivityInfo activityInfo)
        {
            // Duplicates are not checked, so adding an info with an existing name leaves the
            // earlier one the one FindInfo returns.
            _activityInfoList.Add(activityInfo);
        }

        /// <summary>
        /// Adds the information in a list of Super Activity Info objects.
        /// </summary>
        /// <param name="activityInfoList">The activity information list.</param>
        public void AddInfo(IEnumerable<SuperActivityInfo> activityInfoList)
        {
            _activityInfoList.AddRange(activityInfoList);
        }

        /// <summary>
        /// Gets the list.
        /// </summary>
        /// <returns>The list of super activity info objects.</returns>
        public List<SuperActivityInfo> GetList()
        {
            // The live internal list is returned, so changes made by the caller affect this object
            // directly.
            return _activityInfoList;
        }
    }
}
