using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;

namespace valdetor.SolutionIO.MCL;

/// <summary>
/// Turns a stored notebook, its blocks and its dashboard into configuration, the reverse of
/// MclNotebookReader.
/// </summary>
public class MclNotebookWriter
{
    private ValdetorDatabase _database;
    public MclNotebookWriter(ValdetorDatabase database)
    {
        _database = database;
    }

    public string CreateNotebookMclJson(Guid notebookId)
    {
        return MclHelper.MclToJson(CreateNotebookMcl(notebookId));
    }

    public MclConfiguration CreateNotebookMcl(Guid notebookId)
    {
        TblNotebook? tblNotebook = _database.Notebooks.Find(notebookId);
        if (tblNotebook == null)
        {
            throw new Exception("Cannot find block");
        }

        // Use shared method to convert notebook to config
        var notebookConfiguration = TblNotebookToConfig(tblNotebook);

        // Create our configuration
        var notebookConfig = new MclConfiguration()
        {
            ContentType = MclContentType.Notebook,
            Notebooks = new List<NotebookConfiguration>
            {
                notebookConfiguration
            }
        };

        return notebookConfig;
    }

    public NotebookConfiguration TblNotebookToConfig(TblNotebook tblNotebook)
    {
        NotebookConfiguration notebookConfiguration = new NotebookConfiguration()
        {
            Id = tblNotebook.NotebookId,
            Name = tblNotebook.Name,
            Description = tblNotebook.Description,
            NotebookType = tblNotebook.NotebookType,
            NotebookOrder = tblNotebook.NotebookOrder
        };

        notebookConfiguration.Blocks = new List<BlockConfiguration>();

        // Get all blocks and separate them by type
        var dashboardBlocks = tblNotebook.TblBlocks.Where(p => p.BlocktypeId == 3).ToArray();
        var regularBlocks = tblNotebook.TblBlocks.Except(dashboardBlocks).ToArray();

        // Process regular blocks
        for (int i = 0; i < regularBlocks.Length; i++)
        {
            var tblBlock = regularBlocks[i];
            BlockConfiguration blockConfig = MclBlockWriter.TblBlockToConfig(tblBlock);
            
            // Mark the first block if it has no parent within regular blocks (is a root/first block)
            bool parentExists = regularBlocks.Any(p => p.BlockId == tblBlock.ParentId);
            if (!parentExists)
            {
                blockConfig.IsFirstBlock = true;
            }

            notebookConfiguration.Blocks.Add(blockConfig);
        }
        
        // Process dashboard blocks
        foreach (var tblBlock in dashboardBlocks)
        {
            BlockConfiguration blockConfig = MclBlockWriter.TblBlockToConfig(tblBlock);
            notebookConfiguration.DashboardBlocks.Add(blockConfig);
        }

        // Check if this notebook has a dashboard and include it in the configuration
        var dashboard = _database.Dashboards.Find(tblNotebook.NotebookId);
        if (dashboard != null)
        {
            // Include the dashboard configuration with the notebook
            DashboardConfiguration dashboardConfig = MclDashboardWriter.TblDashboardToConfig(dashboard);
            notebookConfiguration.NotebookDashboard = dashboardConfig;
        }
        return notebookConfiguration;
    }
}
