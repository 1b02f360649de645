namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;


/// <summary>
/// Reads and imports MCL block configurations into the database.
/// This is a pure factory class that maintains GUID consistency within a single operation.
/// </summary>
public class MclBlockReader
{
    /// <summary>
    /// Shared with the other readers of the same import so that one source GUID always maps to the
    /// same new GUID across blocks, dashboards and panels.
    /// </summary>
    private ReplaceGuidsList _replaceGuidsList;
    private ValdetorDatabase _database;
    /// <summary>
    /// Null leaves CreatedBy unset on the created blocks.
    /// </summary>
    private Guid? _createdByUserId;

    /// <summary>
    /// Initializes a new instance of the MclBlockReader class.
    /// </summary>
    /// <param name="replaceGuidsList">Guid replacement list for maintaining GUID consistency</param>
    /// <param name="database">Database instance for importing blocks</param>
    /// <param name="createdByUserId">User ID for audit trails</param>
    public MclBlockReader(ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid? createdByUserId = null)
    {
        _replaceGuidsList = replaceGuidsList;
        _database = database;
        _createdByUserId = createdByUserId;
    }

    /// <summary>
    /// Creates a TblBlock from MCL configuration (if you want this class to import it into the database)
    /// </summary>
    /// <param name="mclConfiguration">MCL configuration containing block data</param>
    /// <param name="notebookId">Notebook ID</param>
    /// <returns>Created TblBlock</returns>
    public TblBlock CreateBlockFromConfig(MclConfiguration mclConfiguration, Guid notebookId)
    {
        // Only a configuration whose content type is Block is accepted, so a dashboard or dataset
        // file cannot be read as a block.
        if (mclConfiguration.ContentType != MclContentType.Block)
        {
            throw new Exception("MCL configuration is not a block");
        }

        // An empty or missing block list throws rather than returning null, so callers always get
        // a block or an exception.
        if (mclConfiguration.Blocks == null || mclConfiguration.Blocks.Count == 0)
        {
            throw new Exception("No blocks found in MCL configuration");
        }

        // Get the first (and only) block configuration
        var blockConfig = mclConfiguration.Blocks[0];
        // Only the first entry is imported and any further blocks in the list are ignored. The
        // parent comes from the configuration because no parent override is passed.
        return CreateBlockFromConfig(blockConfig, notebookId);
    }

    /// <summary>
    /// Creates a TblBlock from MCL configuration (if you want this class to import it into the database)
    /// </summary>
    /// <param name="blockConfiguration">MCL configuration containing block data</param>
    /// <param name="notebookId">Notebook ID</param>
    /// <returns>Created TblBlock</returns>
    public TblBlock CreateBlockFromConfig(
        BlockConfiguration blockConfiguration,
        Guid notebookId,
        Guid? parentBlockId = null)
    {
        // The source Id must be present because the new BlockId is derived from it through the
        // replacement list.
        ArgumentNullException.ThrowIfNull(blockConfiguration.Id, nameof(blockConfiguration.Id));
        var blockId = this._replaceGuidsList.GetReplaceGuid(blockConfiguration.Id!.Value);

        ArgumentNullException.ThrowIfNull(blockConfiguration.Title, nameof(blockConfiguration.Title));

        // ParentBlockId is optional in some MCL files
        Guid resolvedParentBlockId;
        // An explicit parent wins and is used exactly as given, without remapping, because the
        // caller already holds an ID valid in the target database.
        if (parentBlockId.HasValue)
        {
            resolvedParentBlockId = parentBlockId.Value;
        }
        else
        {
            // Without an explicit parent, the parent stored in the file is remapped through the
            // same list. A parent imported earlier in this operation therefore resolves to its new
            // ID.
            ArgumentNullException.ThrowIfNull(blockConfiguration.ParentBlockId, nameof(blockConfiguration.ParentBlockId) + " is required when parentBlockId parameter is not provided");
            resolvedParentBlockId = this._replaceGuidsList.GetReplaceGuid(blockConfiguration.ParentBlockId!.Value);
        }


         var tblBlock = new TblBlock()
        {
            BlockId = blockId,
            ParentId = resolvedParentBlockId,
            AutoTitle = blockConfiguration.AutoTitle,
            BlockDescription = blockConfiguration.Description,
            BlockOperatorName = blockConfiguration.OperatorTypeName,
            BlockSettings = blockConfiguration.OperatorSettings,
            BlockTitle = blockConfiguration.Title!,
            BlocktypeId = (int) blockConfiguration.BlockType,
            Disabled = blockConfiguration.Disabled,
            DisplaySettings = blockConfiguration.DisplaySettings,
            ImportanceScore = blockConfiguration.ImportanceScore,
            NotebookId = notebookId,
            CreatedBy = this._createdByUserId
        };

        // Only staged in the context here. Nothing is written until the caller saves the database
        // changes.
        this._database.Blocks.Add(tblBlock);

        return tblBlock;
    }
}
