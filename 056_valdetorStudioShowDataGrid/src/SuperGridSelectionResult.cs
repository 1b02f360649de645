using System;

namespace valdetor.Studio.ShowDataGrid
{
	/// <summary>
	/// Carries one pick made in the case grid: how it was made, the case and event rows and column
	/// involved, and the mouse event that triggered it.
	/// </summary>
	public class SuperGridSelectionResult
    {
        /// <summary>
        /// The data value associated with the control the user selected.
        /// This can be a single data item - or an array of data items
        /// </summary>
        public object Value { get; set; }

        public valdetor.Super.Components.Grid.SuperDataTable.GridSelectionMode SelectionMode { get; set; }

        public valdetor.Engine.Model.Super.SuperCaseRow CaseRow { get; set; }

        public valdetor.Engine.Model.Super.SuperEventRow EventRow { get; set; }

        public valdetor.Engine.Model.Super.SuperColumn Column { get; set; }

        /// <summary>
        /// Keeps the raw browser mouse event so the receiver can read position, buttons and
        /// modifier keys.
        /// </summary>
        public Microsoft.AspNetCore.Components.Web.MouseEventArgs MouseArgs { get; set; }

        public Double CellSize { get; set; }
    }
}
