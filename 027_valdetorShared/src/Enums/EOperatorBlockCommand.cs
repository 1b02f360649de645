namespace valdetor.Shared.Enums
{
    /// <summary>
    /// Numbers differ from EBlockCommand: Remove is 2 here and 3 there.
    /// </summary>
    public enum EOperatorBlockCommand
    {
        AddBlock,
        Edit,
        Remove,
        ShowData,
        Share,
        Clone,
        SaveData,
        Collapse,
        SaveBlock,
        InsertBlockBefore,
        InsertBlockAfter,
        Copy,
        DownloadPackage,
        ToggleDisabled,
        ChangeGroup
    }
}
