/*
 * Turns one stored investigation into an MCL configuration, optionally serialized to JSON.
 * CreateInvestigationMclJson calls CreateInvestigationMcl, which checks that the row exists and
 * wraps the result of InvestigationToConfig in an Investigation-typed configuration.
 * InvestigationToConfig reloads the investigation by id and copies its scalar fields. It then
 * passes each notebook to a MclNotebookWriter built on the same database. The notebook named
 * "~~MAIN~~" becomes MainNotebook and the rest fill Notebooks. InvestigationFolderToConfig is an
 * independent field copy for folders.
 */
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.ConfigurationLanguage;
using valdetor.Engine.ConfigurationLanguage.Configuration;

namespace valdetor.SolutionIO.MCL;

public class MclInvestigationWriter
{
    private ValdetorDatabase _database;

    public MclInvestigationWriter(ValdetorDatabase database)
    {
        _database = database;
    }

    public string CreateInvestigationMclJson(Guid investigationId)
    {
        return MclHelper.MclToJson(CreateInvestigationMcl(investigationId));
    }

    public MclConfiguration CreateInvestigationMcl(Guid investigationId)
    {
        // Find returns null for an unknown id, which is turned into a plain Exception rather than
        // an empty configuration.
        TblInvestigation? tblInvestigation = _database.Investigations.Find(investigationId);
        if (tblInvestigation == null)
        {
            throw new Exception("Cannot find investigation");
        }

        // Create our configuration
        var notebookConfig = new MclConfiguration(MclContentType.Investigation)
        {
            Investigations = new List<InvestigationConfiguration>()
        };

        // The row found here is only used for its id, because InvestigationToConfig reloads the
        // investigation itself.
        var config = InvestigationToConfig(tblInvestigation);
        notebookConfig.Investigations.Add(config);
        return notebookConfig;
    }

    public InvestigationConfiguration InvestigationToConfig(TblInvestigation tblInvestigationOnly)
    {
        // Load the complete investigation with all relationships
        TblInvestigation? tblInvestigation = _database.Investigations.Load(tblInvestigationOnly.InvestigationId);

        ArgumentNullException.ThrowIfNull(tblInvestigation, "tblInvestigation");

        InvestigationConfiguration investigationConfiguration = new InvestigationConfiguration()
        {
            Id = tblInvestigation.InvestigationId,
            Name = tblInvestigation.InvestigationName,
            Description = tblInvestigation.InvestigationDescription,
            DatasetId = tblInvestigation.DatasetId,
            ProjectId = tblInvestigation.ProjectId,
            InvestigationOrder = tblInvestigation.InvestigationOrder,
            InvestigationFolderId = tblInvestigation.InvestigationFolderId,
            Notebooks = new List<NotebookConfiguration>()
        };

        MclNotebookWriter writer = new MclNotebookWriter(_database);
        // If several notebooks carry the main name, only the first becomes MainNotebook; the
        // others appear nowhere, since the loop below excludes that name.
        var mainNotebook = tblInvestigation.TblNotebooks.FirstOrDefault(x => x.Name == "~~MAIN~~")!;
        if (mainNotebook != null)
        {
            var notebookConfiguration = writer.TblNotebookToConfig(mainNotebook);
            investigationConfiguration.MainNotebook = notebookConfiguration;
        }

        // Notebooks are exported in ascending NotebookOrder, so orders 3, 1, 2 come out as 1, 2,
        // 3. OrderBy is stable, so ties keep the order in which TblNotebooks lists them.
        foreach (var tblNotebook in tblInvestigation.TblNotebooks.Where(x => x.Name != "~~MAIN~~").OrderBy(p => p.NotebookOrder))
        {
            var notebookConfiguration = writer.TblNotebookToConfig(tblNotebook);
            investigationConfiguration.Notebooks.Add(notebookConfiguration);
        }

        return investigationConfiguration;
    }

    public InvestigationFolderConfiguration InvestigationFolderToConfig(TblInvestigationFolder tblInvestigationFolder)
    {
        return new InvestigationFolderConfiguration()
        {
            InvestigationFolderId = tblInvestigationFolder.InvestigationFolderId,
            ProjectId = tblInvestigationFolder.ProjectId,
            FolderName = tblInvestigationFolder.FolderName,
            FolderDescription = tblInvestigationFolder.FolderDescription,
            FolderOrder = tblInvestigationFolder.FolderOrder
        };
    }
}
