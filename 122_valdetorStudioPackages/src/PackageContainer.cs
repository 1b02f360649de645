/*
 * Installs the contents of packages into the database and collects what it loads into public
 * lists. A caller passes packages to InstallNotebooks or InstallEnrichmentNotebooks. Each method
 * walks every package item, copies the items of its own type by EntityId and reports progress as
 * it goes. Both methods share InstallCount, so progress keeps rising across calls on the same
 * container instead of restarting at one. The enrichment path also queues the enrichment's dataset
 * pipeline and waits for it before reading back its notebooks.
 */
using System;
using System.Collections.Generic;
using valdetor.Engine.Blocks;
using valdetor.DatabaseRepository.Implementation;
using System.Linq;
using System.Threading.Tasks;
using valdetor.DatabaseRepository.Implementation.Repositories;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.Packages.Types;
using valdetor.SolutionIO;
using valdetor.Studio.DatasetPipelines;
using jalleTia;

namespace valdetor.Studio.Packages
{
    public class PackageContainer
    {
        public List<ValdetorNotebook> Notebooks { get; init; }

        public List<ValdetorDashboard> NotebookDashboards { get; init; }

        public List<ValdetorEnrichmentNotebook> EnrichmentNotebooks { get; init; }

        /// <summary>
        /// Progress&lt;T&gt; captures the synchronization context current when it is created, which
        /// here is the constructor's unless a caller supplies its own instance through init.
        /// </summary>
        public Progress<int> ProgressEvent { get; init; }

        /// <summary>
        /// Report is an explicit IProgress&lt;T&gt; member on Progress&lt;T&gt;, so this
        /// interface-typed view is needed to call it.
        /// </summary>
        IProgress<int> ProgressReport => ProgressEvent;

        /// <summary>
        /// This count is never reset, so a second install call continues from the total the first
        /// one reached.
        /// </summary>
        int InstallCount { get; set; }

        public PackageContainer()
        {
            Notebooks = new List<ValdetorNotebook>();
            NotebookDashboards = new List<ValdetorDashboard>();
            EnrichmentNotebooks = new List<ValdetorEnrichmentNotebook>();
            ProgressEvent = new Progress<int>();
            InstallCount = 0;
        }

        /// <summary>
        /// Copies the enrichment notebooks of the given packages into an enrichment and then runs the enrichment's dataset pipeline.
        /// </summary>
        public async Task InstallEnrichmentNotebooks(IEnumerable<ValdetorPackage> packages, ValdetorDatabase database, Guid enrichmentId, Guid enrichmentDatasetId, Guid userId)
        {
            // If the enrichment does not exist, the method returns without copying anything or
            // reporting progress.
            if (database.Enrichments.GetEnrichment(enrichmentId) != null)
            {
                // This flag is set only after an actual copy, so the pipeline is queued only when
                // at least one enrichment notebook with an EntityId was present.
                var found = false;
                foreach (var package in packages)
                {
                    if (package.PackageItems != null && package.PackageItems.Any())
                    {
                        foreach (var item in package.PackageItems)
                        {
                            if (item.EntityType == PackageItemTypeEnum.EnrichmentNotebook)
                            {
                                if (item.EntityId != null)
                                {
                                    found = true;
                                    database.EnrichmentNotebooks.CopyEnrichmentNotebook(item.EntityId.Value, enrichmentId, userId);

                                    // A caller can set ProgressEvent to null through init; the
                                    // increment sits inside the Report call, so the count also
                                    // stops advancing in that case.
                                    if (ProgressEvent != null)
                                    {
                                        // The pre-increment reports the new total. For example,
                                        // after two earlier installs, this item reports 3.
                                        ProgressReport.Report(++InstallCount);
                                    }
                                }
                            }
                        }
                    }
                }

                if (found)
                {
                    // The pipeline runs once, after all copies are made, rather than once for each
                    // notebook.
                    var pipelineIO = new DatasetPipelineIO(database);
                    (DatasetPipeline pipeline, bool success) = await pipelineIO.AddToQueueAndWait(enrichmentDatasetId, userId);

                    // The list is filled from the pipeline result's notebook list, not from the
                    // copies made above. If the pipeline fails, nothing is added, but the copies
                    // already made stay in the database.
                    if (success)
                    {
                        if (pipeline != null && pipeline.Enrichment != null)
                        {
                            if (pipeline.Enrichment.NotebookList != null)
                            {
                                EnrichmentNotebooks.AddRange(pipeline.Enrichment.NotebookList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the notebooks of the given packages into an investigation in the database, then loads them with their dashboards and queues them for execution.
        /// </summary>
        public void InstallNotebooks(IEnumerable<ValdetorPackage> packages, ValdetorDatabase database, ValdetorInvestigation investigation, Guid projectId, Guid userId, string userDisplayName)
        {
            // A null investigation turns the whole method into a no-op.
            if (investigation != null)
            {
                // The same map instance is passed to every notebook copy made in this call.
                var map = new GuidMapList();
                var notebookIO = new NotebookIO(projectId, database);
                var dashboardIO = new DashboardIO(database);

                foreach (var package in packages)
                {
                    if (package.PackageItems != null && package.PackageItems.Any())
                    {
                        foreach (var item in package.PackageItems)
                        {
                            if (item.EntityType == PackageItemTypeEnum.Notebook)
                            {
                                if (item.EntityId != null)
                                {
                                    // The id returned by the copy, not the package's EntityId, is
                                    // used to load both the notebook and its dashboard.
                                    var notebookId = notebookIO.DirectDatabaseCopyNotebook(item.EntityId.GetValueOrDefault(), investigation.InvestigationId, userId, projectId, map);

                                    var notebook = notebookIO.LoadNotebook(notebookId, investigation.OutputBlock, investigation);

                                    var dashboard = dashboardIO.LoadDashboard(projectId, notebookId);

                                    // The dashboard is kept even when the notebook itself fails to
                                    // load.
                                    if (dashboard != null)
                                    {
                                        NotebookDashboards.Add(dashboard);
                                    }

                                    if (notebook != null)
                                    {
                                        Notebooks.Add(notebook);
                                        // Only notebooks that loaded are queued for execution.
                                        ExecutionQueue.Instance.AddToQueue(notebook);
                                    }

                                    // Progress counts every copied item, including those whose
                                    // notebook failed to load.
                                    if (ProgressEvent != null)
                                    {
                                        ProgressReport.Report(++InstallCount);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
