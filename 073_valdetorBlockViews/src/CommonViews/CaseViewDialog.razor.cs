/*
 * Shows a single case from an investigation in a dialog that fills most of the screen. On
 * initialization it filters the investigation's output case view down to the rows whose case-id
 * column equals CaseId. It keeps a row only when exactly one matches. Rendering shows the case
 * display for that row, or a warning when no investigation was supplied. Closing is passed to the
 * parent through OnCaseViewDialogClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using valdetor.Engine.Blocks;
using valdetor.Shared.Services;
using valdetor.Super.Components.Dialog;
using valdetor.Super.Components.Error;

namespace valdetor.BlockViews.CommonViews;

public class CaseViewDialog : ComponentBase
{
    [Inject] public required MessageService MessageService { get; set; }

    [Parameter]
    public ValdetorInvestigation Investigation { get; set; }

    [Parameter]
    public string CaseId { get; set; }

    [Parameter]
    public EventCallback OnCaseViewDialogClose { get; set; }
    [Parameter] public bool IsFromShareLink { get; set; } = false;

    /// <summary>
    /// Holds only the rows whose case id equals CaseId. It stays null when there is no
    /// investigation, no output case view, or the filter throws.
    /// </summary>
    public valdetor.Engine.Model.Super.SuperCaseView CaseView { get; private set; }

    /// <summary>
    /// Set only when the filter returns exactly one row. Otherwise it is null and the dialog body
    /// renders empty.
    /// </summary>
    public valdetor.Engine.Model.Super.SuperCaseRow CaseRow { get; private set; }

    /// <summary>
    /// Runs once per component instance, so later changes to CaseId or Investigation do not filter
    /// again.
    /// </summary>
    protected override void OnInitialized()
    {
        try
        {
            if (Investigation == null)
                return;

            var superCaseView = Investigation.OutCaseView;
            if (superCaseView != null)
            {
                // Equality match on the case-id column: with CaseId "42", only rows whose id
                // column equals "42" are kept.
                var filter = new valdetor.Engine.FilterAndCalculator.Filter.Attribute.FilterAttribute()
                {
                    ColumnName = superCaseView.CaseTable.CaseIdColumnName,
                    CompareMethod = valdetor.Engine.FilterAndCalculator.Filter.CompareMethodEnum.Equal,
                    CompareValue = CaseId
                };

                this.CaseView = filter.Filter(superCaseView);
                // Zero matches, or a duplicated id giving two rows, leave CaseRow null, so nothing
                // is shown rather than an arbitrary row.
                if (CaseView.Rows.Count == 1)
                {
                    this.CaseRow = CaseView.Rows[0];
                }
            }
        }
        catch (Exception ex)
        {
            // Errors go to the message service instead of breaking the render, and the dialog then
            // opens without case content.
            this.MessageService.ShowError("Unable to open case viewer", ex);
        }
    }

    private async Task HandleCaseViewDialogClose()
    {
        // IsDialogShown is always passed as true, so the dialog only goes away when the parent
        // stops rendering this component.
        await this.OnCaseViewDialogClose.InvokeAsync(EventCallback.Empty);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Investigation != null)
        {
            builder.OpenComponent<SuperDialog>(0);
            builder.AddComponentParameter(1, "Width", "95%");
            builder.AddComponentParameter(2, "Height", "95%");
            builder.AddComponentParameter(3, "IsDialogShown", true);
            builder.AddComponentParameter(4, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCaseViewDialogClose));
            builder.AddComponentParameter(5, "Body", (RenderFragment)(bodyBuilder =>
            {
                if (CaseRow != null)
                {
                    bodyBuilder.OpenElement(6, "div");
                    bodyBuilder.AddAttribute(7, "class", "tw-mb-4 tw-overflow-hidden tw-h-full");
                    bodyBuilder.OpenComponent<CommonCaseDataDisplay>(8);
                    bodyBuilder.AddComponentParameter(9, "CaseRow", CaseRow);
                    bodyBuilder.AddComponentParameter(10, "CaseView", CaseView);
                    bodyBuilder.AddComponentParameter(11, "InvestigationId", Investigation?.InvestigationId);
                    bodyBuilder.AddComponentParameter(12, "DatasetId", Investigation?.DatasetId);
                    bodyBuilder.AddComponentParameter(13, "CaseIdColumnName", Investigation?.OutCaseView?.CaseTable?.CaseIdColumnName);
                    bodyBuilder.AddComponentParameter(14, "IsSingleCase", true);
                    bodyBuilder.AddComponentParameter(15, "IsShared", (bool?)IsFromShareLink);
                    bodyBuilder.CloseComponent();
                    bodyBuilder.CloseElement();
                }
            }));
            builder.CloseComponent();
            return;
        }

        // Fallback for a null Investigation. Its sequence numbers continue from the first branch,
        // so the two layouts never share numbers.
        builder.OpenComponent<SuperDialog>(16);
        builder.AddComponentParameter(17, "Width", "95%");
        builder.AddComponentParameter(18, "Height", "95%");
        builder.AddComponentParameter(19, "IsDialogShown", true);
        builder.AddComponentParameter(20, "OnCloseDialog", EventCallback.Factory.Create(this, HandleCaseViewDialogClose));
        builder.AddComponentParameter(21, "Body", (RenderFragment)(bodyBuilder =>
        {
            bodyBuilder.OpenComponent<GeneralErrorComponent>(22);
            bodyBuilder.AddComponentParameter(23, "IsWarning", true);
            bodyBuilder.AddComponentParameter(24, "AdditionalMessage", "Cannot load investigation.");
            bodyBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
