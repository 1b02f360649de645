using valdetor.Engine.FilterAndCalculator;
using valdetor.Engine.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace valdetor.Engine.Blocks
{
    /// <summary>
    /// This is the base class that all dashboard panels should inherit from our implement
    /// </summary>
    public abstract class DashboardPanelBase
    {
        /// <summary>
        /// This is the default width of the standard dashboard panel.  this can be overwritten by the dashboard.  
        /// THis setting is only used to calculate the values of the width if the dashbaord if Automatic sizing.
        /// </summary>
        public abstract int DefaultSizeX { get; set; }

        /// <summary>
        /// This is the default height of the standard dashboard panel.  this can be overwritten by the dashboard.  
        /// THis setting is only used to calculate the values of the height if the dashbaord if Automatic sizing.
        /// </summary>
        public abstract int DefaultSizeY { get; set; }

        /// <summary>
        /// Default constructor - used to initialize the id GUID of this class
        /// </summary>
        protected DashboardPanelBase()
        {
            // Every instance gets a fresh Id, including the throwaway instances the factory builds
            // only to list or test panel types. A panel restored from storage must have its stored
            // Id assigned over this generated one.
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// The Guid that represents this panel
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// This is the id of the dashboard that this panel belongs to.
        /// </summary>
        public Guid DashboardId { get; set; }

        /// <summary>
        /// The identifier of the input block that this panel will display.
        /// </summary>
        public Guid InputBlockId { get; set; }

        /// <summary>
        /// The title of the panel
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The description of the panel
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The width of the panel.  This value can be calculated overwritten by the dashboard settings.
        /// </summary>
        public int SizeX { get; set; }

        /// <summary>
        /// The height of the panel.  This value can be calculated overwritten by the dashboard settings.
        /// </summary>
        public int SizeY { get; set; }

        /// <summary>
        /// The row on the dashboard where this panel is located.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// The column in the dashboard where this panel is located.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// The date when the panel was created
        /// </summary>
        public DateTime DateCreated { get; set; }

        /// <summary>
        /// The id of the user who created the panel.
        /// </summary>
        public Guid? CreatedByUserId { get; set; }

        /// <summary>
        /// The display name of the user who created the panel.
        /// </summary>
        public string CreatedByUserDisplayName { get; set; }

        /// <summary>
        /// The date when the panel was last modified. NULL if the panel hasn't been modified.
        /// </summary>
        public DateTime? DateModified { get; set; }

        /// <summary>
        /// The id of the user who modified the panle
        /// </summary>
        public Guid? ModifiedByUserId { get; set; }

        /// <summary>
        /// The display name of the user who modified the panel
        /// </summary>
        public string ModifiedByUserDisplayName { get; set; }

        /// <summary>
        /// The content of the panel as loaded from the dashboard block.  The content of this field is different for each panel.
        /// </summary>
        public object Content { get; set; }

        /// <summary>
        /// A reference to the instance of the panel which is used to update the panel.  The type and value of this setting is
        /// specific to the type of dashboard panel.
        /// </summary>
        public object ComponentReference { get; set; }

        /// <summary>
        /// Reference to the container that this panal belongs to.
        /// </summary>
        public object ContainerReference { get; set; }

        /// <summary>
        /// This is a set of extra options.  Each of the different panel types can use this dictionary to store additional panel extra settingss.
        /// </summary>
        public Dictionary<string, object> ExtraOptions { get; set; }

        /// <summary>
        /// This function is used to save the extra options to a JSON string
        /// </summary>
        /// <returns>the JSON string containing the extra options.</returns>
        public string SaveExtraOptionsToText()
        {
            // This class never initializes ExtraOptions, so it can still be null when saved. A
            // panel that needs extra settings must create the dictionary first.
            return ValdetorJson.SerializeObject(ExtraOptions);
        }

        /// <summary>
        /// This function is used to load the extra options from a JSON string.
        /// </summary>
        /// <param name="jsonText">the string to load the JSON dictionary from.</param>
        public void LoadExtraOptionsFrom(string jsonText)
        {
            // Replaces the whole dictionary rather than merging into it. With Newtonsoft, values
            // come back as loosely typed objects. Whole numbers are read as long, so an int saved
            // as 5 returns as 5L. Nested objects and arrays return as JObject and JArray rather
            // than their original types. A null jsonText throws.
            ExtraOptions = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonText);
        }

        /// <summary>
        /// Does this dashboard panel support the type of data stored in the dataset.
        /// </summary>
        /// <param name="dataType">The type of the data to check.</param>
        /// <returns>true if the dashboard panel supports this data type.</returns>
        public abstract bool IsDataTypeValid(Type dataType);

        /// <summary>
        /// This function tests to see if the provided data is valid in for the given dashboard panel.
        /// </summary>
        /// <param name="data">The data to test.</param>
        /// <returns>true if the data is valid for the dashboard panel.</returns>
        public abstract bool IsDataValid(object data);

        /// <summary>
        /// This function gets the type name of the display component that this panel uses to display its content.
        /// </summary>
        /// <returns></returns>
        public abstract Type GetDisplayComponentType();

        /// <summary>
        /// The text name of the paneltype.  This is displayed when a user tries to select a panel of a certain type.
        /// </summary>
        /// <returns>The name of the panel to display the the frontend user.</returns>
        public abstract string GetPanelTypeDisplayName();
    }
}
