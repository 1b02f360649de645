using valdetor.Engine.Model.Super;
using valdetor.Types;
using System.Collections.Generic;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;

namespace valdetor.Engine.FilterAndCalculator.Filter
{
    /// <summary>
    /// This class implements a list of IFilter objects, and manages the execution of a list of filters.
    /// 
    /// A IFilter object takes a list of Cases in and outputs a list of Cases.
    /// The Cases are containing a reference to the parent Log, a list of events with a reference to their parent Cases.
    /// Events have Attributes that are name Value pairs that are in practice SQL data tabel columns and data cells.
	/// Various processes are expecting certain attributes to exist with anticipated types that are passed along the way
	/// to the data visualizartion engine to select from view.  There are simple and complex attribute objects.
    /// </summary>
    public class SuperFilterList
    {
        private List<IFilter> _filterList;

        /// <summary>
        /// Constructor to create an empty SuperFilterList.
        /// </summary>
        public SuperFilterList()
        {
            _filterList = new List<IFilter>();
        }

        /// <summary>
        /// List of IFilter objects in this SuperFilterList object.
        /// </summary>
        public List<IFilter> List
        {
            get { return _filterList; }
        }

        /// <summary>
        /// Adds a new IFilter object to the SuperFilterList.
        /// </summary>
        /// <param name="filter">An IFilter object that will passes Cases from the source Case List to the output Case list.</param>
        public void Add(IFilter filter)
        {
            _filterList.Add(filter);
        }

        /// <summary>
        /// Removes an existing IFilter objec from the list of IFilter objects.
        /// </summary>
        /// <param name="filter">An existing IFilter object to remove from the collection of IFilter objects.</param>
        public void Remove(IFilter filter)
        {
            _filterList.Remove(filter);
        }

        /// <summary>
        /// Checks whether the IFilter object exists in the collection of IFilter objects; the result is not returned.
        /// </summary>
        /// <param name="filter">An existing IFilter object that we will test to see if it exists in the collection of IFilter objects.
        /// </param>
        public void Exist(IFilter filter)
        {
            _filterList.Contains(filter);
        }

        /// <summary>
        /// Removes all the IFilter objects from the collection of IFilter objects.
        /// </summary>
        public void Clear()
        {
            if (_filterList != null)
            {
                _filterList.Clear();
            }
            else
            {
                _filterList = new List<IFilter>();
            }
        }

        /// <summary>
        /// Creates a new log based on the original log with only the cases included that match the filter rules.
        /// </summary>
        /// <param name="caseView">The SuperCaseView that goes through each Filter in the series and outputs a new SuperCaseView with the result.</param>
        /// <returns>Returns a new SuperCaseView with the results of passing that Case list through each Filter in the series.</returns>
        public SuperCaseView Execute(SuperCaseView caseView)
        {
            var currentView = caseView;

            // Filters run in list order, and each one receives the previous filter's output.
            foreach (var filter in _filterList)
            {
                // This tests the input view, not currentView. If the input has rows, every filter
                // runs, even after an earlier filter has emptied the view.
                if (caseView.Rows.Count > 0)
                {
                    currentView = filter.Filter(currentView);
                }
            }

            return currentView;
        }

        /// <summary>
        /// Saves the current set of filter objects to a string so they can be persisted into an output file.
        /// </summary>
        /// <returns>Returns a string of JSON representing the settings that were used on the calculation.</returns>
        public string SaveSettingsToString()
        {
            var settingsList = new SuperFilterListSettings();

            foreach (var filter in _filterList)
            {
                var settings = new FilterSettings(filter);
                settingsList.FilterSettingsList.Add(settings);
            }

            return ValdetorJson.SerializeObject(settingsList);
        }

        /// <summary>
        /// Initializes the current settings from text (JSON string) that was serialized.  This is used when the settings are to be loaded from an
        /// output file and we set the variables to the values in the text.  This allows us to re-execute when desired or show the variable values.
        /// </summary>
        /// <param name="text">A string of JSON that represents the settings object.</param>
        public void LoadSettingsFromText(string text)
        {
            // The list is cleared first. If a filter type cannot be found, the exception leaves
            // only the filters loaded before it.
            _filterList.Clear();
            // Null or "null" text gives an empty chain.
            var settings = JsonConvert.DeserializeObject<SuperFilterListSettings>(text);
            if (settings != null)
            {
                foreach (var filterSettings in settings.FilterSettingsList)
                {
                    var filter = FilterSettings.CreateFilterFromSettings(filterSettings);
                    _filterList.Add(filter);
                }
            }
        }

        /// <summary>
        /// A helper method to determine the percentage of cases that were removed from the log of cases.
        /// </summary>
        /// <param name="caseCountBefore">Number of cases before the filter was executed.</param>
        /// <param name="caseCountAfter">Number of cases after the filter was executed.</param>
        /// <returns>Returns the percentage of cases removed from the calculation that was executed.</returns>
        public static double CalculatePercent(int caseCountBefore, int caseCountAfter)
        {
            // An empty input returns 0, which avoids a division by zero.
            if (caseCountBefore == 0)
            {
                return 0;
            }

            // The result is zero or negative when cases are removed. For example, 200 before and
            // 150 after gives (150-200)/200*100 = -25.
            return ((double)(caseCountAfter - caseCountBefore) / (double)caseCountBefore) * 100;
        }
    }
}
