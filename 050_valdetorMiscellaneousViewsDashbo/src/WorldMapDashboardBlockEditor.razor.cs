/*
 * Editor for a world-map dashboard block that sits under a calculator block. On initialization,
 * SetDefaultValues takes its starting state from EditorWrapper according to the add or edit mode,
 * then GetOutput wraps the parent's output data and the chosen map type into OutputValue.
 * ValidateInputSettings goes straight to NotifyParent, which hands Title, Description and a new
 * DashboardBlock linked to the same parent back to EditorWrapper. Failures along this path are
 * logged, and most are also shown through MessageService.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using valdetor.BlockViews;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;
using valdetor.Engine.Model.Super;

namespace valdetor.MiscellaneousViews.Dashboard;

public partial class WorldMapDashboardBlockEditor : ValdetorEditorBase
{
    [Inject] private ILogger<WorldMapDashboardBlockEditor> Log { get; set; }

    /// <summary>
    /// List of all possible panel components
    /// </summary>
    public DashboardPanelBase[] DashboardPanelTypes { get; set; }

    public SelectorOutput OutputValue { get; set; }

    public SelectorOutput MapDataSelector { get; set; }

    /// <summary>
    /// The parent block that provides the data to be displayed
    /// </summary>
    public CalculatorBlock ParentBlock { get; set; }

    public DashboardBlock Block { get; set; }

    private string Title { get; set; }

    private string Description { get; set; }

    /// <summary>
    /// Holds the lower-cased name of an ValdetorWorldMapType value, as bound by the select in the
    /// markup.
    /// </summary>
    public string TargetMapType { get; set; }

    protected override void OnInitialized()
    {
        try
        {
            // Any exception here, including one from GetOutput, is logged and also shown to the
            // user.
            SetDefaultValues(EditorWrapper.CaseView);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
        }
    }

    protected override void NotifyParent(bool success)
    {
        try
        {
            if (success)
            {
                // The new block carries only the parent link; title and description go to
                // EditorWrapper instead.
                var newBlock = new DashboardBlock
                {
                    ParentBlock = ParentBlock
                };

                EditorWrapper.Title = Title;
                EditorWrapper.Description = Description;
                EditorWrapper.SetValidBlock(newBlock);
            }
            else
            {
                EditorWrapper.AggregateValidationErrors(ValidationErrorMessages);
            }
        }
        catch (Exception ex)
        {
            // Unlike the other handlers, this one only logs and shows nothing to the user.
            Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
        }
    }

    public override void ValidateInputSettings()
    {
        // No input checks are made, so the editor always reports success.
        NotifyParent(true);
    }

    protected override void SetDefaultValues(SuperCaseView caseView)
    {
        ValidationErrorMessages = new List<string>();
        OutputValue = new SelectorOutput();

        // In any state other than Add or Edit, ParentBlock and Block keep their earlier values.
        switch (EditorWrapper.SettingsViewState)
        {
            case ESettingsViewState.Add:
                ParentBlock = EditorWrapper.ParentBlock as CalculatorBlock;
                OutputValue = new SelectorOutput();
                break;
            case ESettingsViewState.Edit:
                // If the existing block is not a DashboardBlock, Block becomes null, and reading
                // its Title throws into the handler in OnInitialized.
                Block = EditorWrapper.ExistingBlock as DashboardBlock;
                ParentBlock = EditorWrapper.ExistingBlock.ParentBlock as CalculatorBlock;
                Title = Block.Title;
                Description = Block.Description;
                break;
        }

        GetOutput();
    }

    public void GetOutput()
    {
        try
        {
            // Uses TargetMapType as it is at call time. If ParentBlock is null, the exception is
            // logged and shown.
            OutputValue = new SelectorOutput()
            {
                OutputValue = ParentBlock.OutputData,
                ExtraOptions = new Dictionary<string, object>
                {
                    { "MapType", TargetMapType },
                },
            };
        }
        catch (Exception ex)
        {
            Log.LogError(ex, $"{GetType().Name}::{System.Reflection.MethodBase.GetCurrentMethod()}");
            MessageService.ShowError(ex);
        }
    }

    public override Dictionary<string, object> GetParameters(BaseBlock block)
    {
        // This editor supplies no parameter dictionary.
        return null;
    }

    public override Task AutoGenerateTitle()
    {
        // No title is generated; the method completes at once.
        return Task.CompletedTask;
    }
}
