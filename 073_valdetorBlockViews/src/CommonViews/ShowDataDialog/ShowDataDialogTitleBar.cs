/*
 * A title bar component whose Title parameter, if null or blank at initialization, is replaced by
 * a fixed default label.
 */
namespace valdetor.BlockViews.CommonViews.ShowDataDialog
{
    public partial class ShowDataDialogTitleBar: Microsoft.AspNetCore.Components.ComponentBase
    {
        [Microsoft.AspNetCore.Components.Parameter]
        public string Title { get; set; }
        protected override void OnInitialized()
        {
            if (string.IsNullOrWhiteSpace(this.Title))
            {
                this.Title = "Case Explorer";
            }
        }
    }
}
