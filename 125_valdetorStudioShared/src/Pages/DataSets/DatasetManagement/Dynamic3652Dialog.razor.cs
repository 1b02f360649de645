using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace valdetor.Studio.Shared.Pages.DataSets.DatasetManagement
{
    public partial class Dynamic3652Dialog : ComponentBase
    {
        /// <summary>
        /// Gets or sets if the component is visible or not
        /// </summary>
        [Parameter]
        public bool IsVisible { get; set; }
        /// <summary>
        /// Raised when the dialog is closed; the parent must set IsVisible to false, since the
        /// dialog renders only while it is true.
        /// </summary>
        [Parameter]
        public EventCallback OnCancel { get; set; }
        private void HandleCreateConnectorSetup()
        { }

    }
}
