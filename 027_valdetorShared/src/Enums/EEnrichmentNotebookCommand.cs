/*
 * Enrichment notebook commands: pasting a block or adding one.
 */
namespace valdetor.Shared.Enums
{
    public enum EEnrichmentNotebookCommand
    {
        PasteBlock,
        AddBlock
    }
}
