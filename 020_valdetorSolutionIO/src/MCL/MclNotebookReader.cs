/*
 * Rebuilds notebooks in the database from MCL configurations. The JSON entry point deserializes to
 * an MclConfiguration, then takes its first notebook, then builds rows from that
 * NotebookConfiguration. The same ReplaceGuidsList, database and creator id go to MclBlockReader
 * and MclDashboardReader, so the ids mapped for the notebook, its blocks and its dashboard come
 * from one list. Each method adds the notebook row before creating blocks, then reads the notebook
 * back with Find and returns it.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Factory;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;
using Newtonsoft.Json;

namespace valdetor.SolutionIO.MCL;

public class MclNotebookReader
{
    /// <summary>
    /// Shared with every block and dashboard reader created here, so a configuration id maps to the
    /// same replacement id across them.
    /// </summary>
    private ReplaceGuidsList _replaceGuidsList;
    private ValdetorDatabase _database;
    /// <summary>
    /// Optional here, but required once a configuration includes a NotebookDashboard.
    /// </summary>
    private Guid? _createdByUserId;

    public MclNotebookReader(ReplaceGuidsList replaceGuidsList, ValdetorDatabase database, Guid? createdByUserId = null)
    {
        _replaceGuidsList = replaceGuidsList;
        _database = database;
        _createdByUserId = createdByUserId;
    }

    /// <summary>
    /// Creates a notebook from a notebook configuration and adds it to the specified investigation.
    /// The linking block is used as parent for the first notebook block. mclText must be a full
    /// notebook configuration (JSON string).
    /// </summary>
    public TblNotebook CreateNotebookFromMcl(string mclText, Guid investigationId, Guid outputBlockId, decimal? newNotebookOrder)
    {
        var mclConfiguration = JsonConvert.DeserializeObject<MclConfiguration>(mclText);

        if (mclConfiguration == null)
            throw new Exception("Not valid MCL data");

        return CreateNotebookFromConfig(mclConfiguration, investigationId, newNotebookOrder, outputBlockId);
    }

    public TblNotebook CreateNotebookFromConfig(MclConfiguration mclConfiguration, Guid investigationId, decimal? newNotebookOrder = null, Guid? outputBlockId = null)
    {
        if (mclConfiguration.ContentType != MclContentType.Notebook)
            throw new Exception("MCL configuration is not a notebook");
        // Only Notebooks[0] is used below; any further notebooks in the configuration are ignored.
        if (mclConfiguration.Notebooks == null || mclConfiguration.Notebooks.Count == 0)
            throw new Exception("No notebooks found in MCL configuration");

        NotebookConfiguration notebook = mclConfiguration.Notebooks[0];
        return CreateNotebookFromConfig(notebook, investigationId, newNotebookOrder, outputBlockId);
    }

    public TblNotebook CreateNotebookFromConfig(NotebookConfiguration notebookConfiguration, Guid investigationId, decimal? newNotebookOrder = null, Guid? outputBlockId = null)
    {
        // The project is required even when no dashboard is created, so an investigation without a
        // project always fails here.
        TblProject? tblProject = _database.Projects.GetProjectFromInvestigation(investigationId);
        ArgumentNullException.ThrowIfNull(tblProject, "tblProject");

        ArgumentNullException.ThrowIfNull(notebookConfiguration.Id, "notebookConfiguration.Id");

        // The stored notebook id is the replacement for the configuration id, not the
        // configuration id itself. That mapped id is passed to every block and reused as the
        // dashboard id.
        Guid notebookId = _replaceGuidsList.GetReplaceGuid(notebookConfiguration.Id.Value);

        ArgumentNullException.ThrowIfNull(notebookConfiguration.Name, "notebookConfiguration.Name");
        TblNotebook tblNotebook = new TblNotebook()
        {
            CreatedBy = _createdByUserId,
            NotebookId = notebookId,
            Name = notebookConfiguration.Name,
            Description = notebookConfiguration.Description,
            NotebookType = notebookConfiguration.NotebookType,
            InvestigationId = investigationId
        };

        // An explicit order wins over the configured one. For example, an argument of 2.5 with a
        // configured order of 1 stores 2.5. If both are null, the check below throws.
        if (newNotebookOrder == null)
            newNotebookOrder = notebookConfiguration.NotebookOrder;

        ArgumentNullException.ThrowIfNull(newNotebookOrder, "newNotebookOrder");
        tblNotebook.NotebookOrder = newNotebookOrder.Value;
        _database.Notebooks.Add(tblNotebook);
        MclBlockReader blockReader = new MclBlockReader(_replaceGuidsList, _database, _createdByUserId);

        foreach (BlockConfiguration block in notebookConfiguration.Blocks)
        {
            // Only blocks flagged as first get outputBlockId as their parent. MclNotebookWriter
            // flags every regular block whose parent is not another regular block, so several
            // flagged blocks all attach to the same outputBlockId.
            if (block.IsFirstBlock != null && block.IsFirstBlock.Value)
            {
                blockReader.CreateBlockFromConfig(block, notebookId, outputBlockId);
            }
            else
            {
                blockReader.CreateBlockFromConfig(block, notebookId);
            }
        }

        // Dashboard blocks never receive outputBlockId, whatever their IsFirstBlock value.
        foreach (BlockConfiguration block in notebookConfiguration.DashboardBlocks)
        {
            blockReader.CreateBlockFromConfig(block, notebookId);
        }

        // Check if notebook has a dashboard configuration and create the dashboard
        if (notebookConfiguration.NotebookDashboard != null)
        {
            // A Guid.Empty user id passes this check, unlike the empty-dashboard branch below,
            // which skips Guid.Empty.
            ArgumentNullException.ThrowIfNull(_createdByUserId, "CreatedBy user ID is required when creating notebooks with dashboards");

            // Create a temporary dashboard reader to handle the dashboard creation
            MclDashboardReader dashboardReader = new MclDashboardReader(_replaceGuidsList, _database, tblProject.ProjectId, _createdByUserId.Value);

            // Create the notebook dashboard
            // The dashboard ID will be the notebook ID
            dashboardReader.CreateNotebookDashboardFromConfig(notebookConfiguration.NotebookDashboard, notebookId, tblProject.ProjectId);
        }
        else
        {
            // No explicit dashboard configuration, but we still need to create an empty dashboard for the notebook
            if (_createdByUserId.HasValue && _createdByUserId.Value != Guid.Empty)
            {
                // Without a user id, or with Guid.Empty, the notebook is stored with no dashboard
                // row. Keying the dashboard by notebook id matches how MclNotebookWriter looks it
                // up with Dashboards.Find(NotebookId).
                TblDashboard tblDashboard = new TblDashboard()
                {
                    DashboardId = notebookId, // Use notebook ID as dashboard ID
                    Name = notebookId.ToString(), // Use notebook ID as name
                    ProjectId = tblProject.ProjectId,
                    IsNotebookDashboard = true,
                    CreatedBy = _createdByUserId.Value,
                    DateCreated = DateTime.UtcNow
                };
                _database.Dashboards.Add(tblDashboard);
            }
        }

        // The returned row is the one read back from the database, not the object built above. If
        // it cannot be found, an ArgumentNullException is thrown.
        TblNotebook? checkTblNotebook = _database.Notebooks.Find(notebookId);
        ArgumentNullException.ThrowIfNull(checkTblNotebook, "tblNotebook");
        return checkTblNotebook;
    }
    
    /// <summary>
    /// Creates the main notebook of an investigation from a notebook configuration, using the investigation ID as notebook ID
    /// </summary>
    public TblNotebook CreateMainNotebookFromConfig(NotebookConfiguration notebookConfiguration, Guid investigationId)
    {
        ArgumentNullException.ThrowIfNull(notebookConfiguration.Name, "notebookConfiguration.Name");
        // The main notebook uses the investigation id directly as its notebook id, with no GUID
        // replacement. A missing order becomes 0.
        TblNotebook tblNotebook = new TblNotebook()
        {
            CreatedBy = _createdByUserId,
            NotebookId = investigationId,
            InvestigationId = investigationId,
            Name = notebookConfiguration.Name,
            Description = notebookConfiguration.Description,
            NotebookType = notebookConfiguration.NotebookType,
            NotebookOrder = notebookConfiguration.NotebookOrder ?? 0
        };
        _database.Notebooks.Add(tblNotebook);
        MclBlockReader blockReader = new MclBlockReader(_replaceGuidsList, _database, _createdByUserId);

        foreach (BlockConfiguration block in notebookConfiguration.Blocks)
        {
            // Unlike CreateNotebookFromConfig, no parent block is passed and IsFirstBlock is not
            // consulted. DashboardBlocks and NotebookDashboard are not read here at all.
            blockReader.CreateBlockFromConfig(block, investigationId);
        }
        TblNotebook? checkBlNotebook = _database.Notebooks.Find(investigationId);
        ArgumentNullException.ThrowIfNull(checkBlNotebook, "tblNotebook");
        return checkBlNotebook;
    }
}
