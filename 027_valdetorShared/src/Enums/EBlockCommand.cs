namespace valdetor.Shared.Enums
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so inserting a member renumbers every
    /// command after it.
    /// </summary>
    public enum EBlockCommand
    {
        AddBlock,
        Edit,
        EditTemplate,
        Remove,
        QuickRemove,
        AddSingleValue,
        AddSingleValueDatatable,
        AddMultiValueDatatable,
        AddDatatableDashboardBlock,
        AddProcessMap,
        AddRecommendationPanel,
        AddRecommendationSentencePanel,
        ShowData,
        Share,
        Clone,
        SaveData,
        Collapse,
        SaveBlock,
        InsertBlockBefore,
        InsertBlockAfter,
        InsertPromptBlockBefore,
        InsertPromptBlockAfter,
        CopyBlock,
        AddWorldMap,
        AddCalculatorDashboardPanel,
        ShowInformation
    }
}
