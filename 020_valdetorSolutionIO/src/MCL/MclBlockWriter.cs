namespace valdetor.SolutionIO.MCL;

using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using System;
using System.Collections.Generic;

/// <summary>
/// Builds the portable form of a single block from the database, and can add a block from such a
/// form. Unlike the reader, it keeps IDs exactly as they are.
/// </summary>
public class MclBlockWriter
{
    private ValdetorDatabase _database;

    public MclBlockWriter(ValdetorDatabase database)
    {
        _database = database;
    }


    /// <summary>
    /// Creates a stringified version of the current block and all its children.
    /// </summary>
    /// <param name="blockId">The block to get the information for</param>
    /// <returns>The Json stringified version of the MCL configuration</returns>
    public string CreateBlockMclJson(Guid blockId)
    {
        // Serialization is delegated so the JSON layout stays identical to what MclHelper reads
        // back.
        var mcl = this.CreateBlockMcl(blockId);

        var json = MclHelper.MclToJson(mcl);

        return json;
    }

    /// <summary>
    /// Creates the MCL configuration for a block and all its children.
    /// </summary>
    /// <param name="blockId">The block to get the information for</param>
    /// <returns>The generated MCL configuration</returns>
    public MclConfiguration CreateBlockMcl(Guid blockId)
    {
        var tblBlock = this._database.Blocks.Find(blockId);

        if (tblBlock == null)
        {
            // An unknown ID throws instead of producing an empty configuration.
            throw new Exception("Cannot find block");
        }

        var singleBlock = TblBlockToConfig(tblBlock);

        // The result always holds exactly one block, whatever the summary says about children.
        // This matches the reader, which only imports Blocks[0].
        var mcl = new MclConfiguration()
        {
            ContentType = MclContentType.Block,
            Blocks = new List<BlockConfiguration>(1)
            {
                singleBlock
            }
        };

        return mcl;
    }

    /// <summary>
    /// Converts a TblBlock to a BlockConfiguration
    /// </summary>
    /// <param name="tblBlock">The database representation of the block</param>
    /// <returns>The BlockConfiguration</returns>
    public static BlockConfiguration TblBlockToConfig(TblBlock tblBlock)
    {
        // ParentId is exported unchanged. On import it is either overridden by the caller or
        // remapped through the replacement list.
        return new BlockConfiguration()
        {
            Id = tblBlock.BlockId,
            Title = tblBlock.BlockTitle,
            Description = tblBlock.BlockDescription,
            AutoTitle = tblBlock.AutoTitle,
            Disabled = tblBlock.Disabled,
            ImportanceScore = tblBlock.ImportanceScore,
            DisplaySettings = tblBlock.DisplaySettings,
            OperatorTypeName =  tblBlock.BlockOperatorName,
            OperatorSettings = tblBlock.BlockSettings,
            BlockType = (valdetor.Engine.Blocks.BlockTypeEnum) tblBlock.BlocktypeId,
            ParentBlockId = tblBlock.ParentId
        };
    }


    /// <summary>
    /// Converts an MCL configuration back to a TblBlock for the database
    /// </summary>
    /// <param name="notebookId">Notebook ID</param>
    /// <param name="parentBlockId">Parent block ID</param>
    /// <param name="importanceScore">Importance score of the block</param>
    /// <param name="blockConfiguration">Block configuration</param>
    /// <returns>The TblBlock</returns>
    public static TblBlock ConfigToTblBlock(
        Guid notebookId,
        Guid parentBlockId,
        int importanceScore,
        BlockConfiguration blockConfiguration)
    {
        // Checked by hand here, where the reader uses ArgumentNullException, so both paths reject
        // a missing Id or Title before any record is built.
        if (blockConfiguration.Id.HasValue == false)
        {
            throw new Exception("Block ID is required");
        }

        if (blockConfiguration.Title == null)
        {
            throw new Exception("Block title is required");
        }

        return new TblBlock()
        {
            NotebookId = notebookId,
            BlockId = blockConfiguration.Id.Value,
            BlockTitle = blockConfiguration.Title!,
            BlockDescription = blockConfiguration.Description,
            AutoTitle = blockConfiguration.AutoTitle,
            Disabled = blockConfiguration.Disabled,
            ImportanceScore = importanceScore,
            DisplaySettings = blockConfiguration.DisplaySettings,
            BlockOperatorName = blockConfiguration.OperatorTypeName,
            BlockSettings = blockConfiguration.OperatorSettings,
            BlocktypeId = (int)blockConfiguration.BlockType,
            ParentId = parentBlockId
        };
    }

    public TblBlock CreateBlockFromMcl(
        Guid notebookId,
        Guid parentBlockId,
        int importanceScore,
        MclConfiguration mclConfiguration)
    {
        // The content type is not checked here, only that at least one block exists. Only the
        // first block is used.
        if (mclConfiguration.Blocks == null || mclConfiguration.Blocks.Count == 0)
        {
            throw new Exception("No blocks found in MCL configuration");
        }

        // Get the first (and only) block configuration
        var blockConfig = mclConfiguration.Blocks[0];
        
        var tblBlock = ConfigToTblBlock(
            notebookId: notebookId,
            parentBlockId: parentBlockId,
            importanceScore: importanceScore,
            blockConfiguration: blockConfig);

        // Staged only. The caller must save the changes.
        this._database.Blocks.Add(tblBlock);

        return tblBlock;
    }
}
