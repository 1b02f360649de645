using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.FilterAndCalculator.Filter;

namespace valdetor.FilterViews;

public abstract class ValdetorFilterEditorBase : ValdetorEditorBase
{
    protected abstract IFilter GetFilter();

    public override async System.Threading.Tasks.Task AutoGenerateTitle()
    {
        // A title is generated only when the wrapper has auto-title on. ToEnglish describes the
        // filter against the wrapper's case view, and a null result leaves the title unchanged.
        if (this.EditorWrapper != null && EditorWrapper.AutoTitle)
        {
            var caseView = EditorWrapper.CaseView;
            var filter = GetFilter();

            if (caseView != null && filter != null)
            {
                var title = filter.ToEnglish(caseView);
                if (title != null)
                {
                    await EditorWrapper.UpdateTitle(title);
                }
            }
        }
    }

    public void SetSettings()
    {
        var filter = GetFilter();
        if (filter != null)
        {
            if (this.EditorWrapper != null)
            {
                this.EditorWrapper.Settings = filter.SaveSettingsToString();
            }
        }
    }

    protected override void NotifyParent(bool success)
    {
        try
        {
            if (success)
            {
                var filter = GetFilter();

                var block = new FilterBlock
                {
                    Filter = filter
                };
                // When the wrapper holds a settings string, such as one stored by SetSettings, it
                // is loaded onto the new block's filter before the block is handed over.
                if (!string.IsNullOrEmpty(this.EditorWrapper.Settings))
                {
                    block.Filter.LoadSettingsFromText(this.EditorWrapper.Settings);
                }

                this.EditorWrapper.SetValidBlock(block);
            }
            else
            {
                // On failure no block is set; the validation messages go to the wrapper instead.
                this.EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
            }
        }
        catch (Exception ex)
        {
            RaiseException(ex);
        }
    }
}
