/*
 * Holds a square grid of follow items, with one cell for each ordered pair of the log's activity
 * names. A dictionary maps each name to its row and column index. The constructor builds that
 * index and fills every cell with an empty item, so callers turn a name into an index with
 * ActivityNameToArrayIndex before calling GetMatrixItem.
 */
using valdetor.Engine.Model.Super;
using System.Collections.Generic;

namespace valdetor.Engine.FilterAndCalculator.Calculators
{
    public class DirectFollowMatrix
    {
        private readonly SuperLog Log;
        private readonly DirectFollowMatrixItem[,] matrixItems;
        private readonly int _activityCount;

        public Dictionary<string, int> ActivityLookup { get; set; }
        public int ActivityCount => _activityCount;

        public DirectFollowMatrix(SuperLog log)
        {
            Log = log;
            // A log with no activity names gives a zero-sized matrix.
            _activityCount = Log.ActivityNames?.Length ?? 0;

            ActivityLookup = new Dictionary<string, int>();
            for (int i = 0; i < _activityCount; i++)
            {
                string name = Log.ActivityNames[i];
                // Dictionary.Add throws on a repeated key, so activity names must be unique.
                ActivityLookup.Add(name, i);
            }

            // Initialize the 2D array
            matrixItems = new DirectFollowMatrixItem[_activityCount, _activityCount];
            for (int i = 0; i < _activityCount; i++)
            {
                for (int j = 0; j < _activityCount; j++)
                {
                    matrixItems[i, j] = new DirectFollowMatrixItem();
                }
            }
        }

        public int ActivityNameToArrayIndex(string activityName)
        {
            // Throws KeyNotFoundException for a name that is not in the log.
            return ActivityLookup[activityName];
        }

        public DirectFollowMatrixItem GetMatrixItem(int firstIndex, int lastIndex)
        {
            return matrixItems[firstIndex, lastIndex];
        }


    }
}
