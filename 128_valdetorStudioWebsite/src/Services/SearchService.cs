/*
 * Runs a tenant-wide text search over ten kinds of stored entities and returns one ranked, paged
 * result set. SearchAsync checks the query and paging values, then loads the tenant's projects
 * once to build a set of project ids and a lookup of project names. It then starts one background
 * task for each requested entity type. Each per-type method reads its entities through the
 * database service and does a case-insensitive substring test on a few text fields. It returns its
 * own list, or an empty list after logging an exception. SearchAsync then merges the lists, counts
 * hits per type, ranks them and cuts out the requested page.
 */
using valdetor.DatabaseRepository;
using valdetor.DatabaseRepository.Models;
using valdetor.Studio.Api.Dto.Search;

namespace valdetor.Studio.Website.Services
{
    /// <summary>
    /// Keeps no per-request state in fields. Each search call passes its values as arguments, and
    /// every per-type method reaches storage through _dbService.Database, including those running
    /// at the same time on pool threads.
    /// </summary>
    public class SearchService
    {
        private readonly ValdetorDbService _dbService;

        /// <summary>
        /// These are the accepted filter names and the default set when no filter is given. Lookups
        /// use the default comparer, which is case-sensitive, so "project" does not match
        /// "Project". The same strings are written into EntityType on results and counted in
        /// CountsByType. A new type therefore needs an entry here, a branch in SearchAsync and a
        /// search method.
        /// </summary>
        private static readonly HashSet<string> AllEntityTypes = new()
        {
            "Project", "Investigation", "Notebook", "Block", "Dashboard",
            "DashboardPanel", "Dataset", "Enrichment", "Action", "App"
        };

        public SearchService(ValdetorDbService dbService)
        {
            _dbService = dbService;
        }

        /// <summary>
        /// Execute a global search across entity types for the given tenant.
        /// </summary>
        public async Task<SearchResponse> SearchAsync(Guid tenantId, string query,
            string[]? entityTypeFilters, Guid? projectId, int page, int pageSize)
        {
            // Rejects null, empty, all-whitespace and one-character queries with
            // ArgumentException. The length is measured before trimming, so " a" passes and ends
            // up searching for "a".
            if (string.IsNullOrWhiteSpace(query) || query.Length < 2)
            {
                throw new ArgumentException("Search query must be at least 2 characters");
            }

            // Clamps pageSize into 1..100 and page to at least 1. For example, pageSize 0 becomes
            // 1, 250 becomes 100 and 20 stays 20, while page 0 or -5 becomes 1.
            pageSize = Math.Min(Math.Max(pageSize, 1), 100);
            page = Math.Max(page, 1);

            // Lowercases the term once here, so each per-type method only lowercases the field
            // values it compares against.
            var searchTerm = query.Trim().ToLowerInvariant();
            // Returns either the shared static set or a new filtered set. This method only reads
            // it through Contains.
            var typesToSearch = GetEntityTypesToSearch(entityTypeFilters);

            // Get all projects for this tenant
            var projects = _dbService.Database.Projects.GetTenantProjects(tenantId);
            // ToDictionary throws if two projects share a ProjectId. A null Name is stored as an
            // empty string, so the ProjectName on results is never null for project-scoped types.
            var projectLookup = projects.ToDictionary(p => p.ProjectId, p => p.Name ?? "");
            // With a projectId, the set holds that id only if it belongs to this tenant's
            // projects. An id from another tenant gives an empty set, so every project-scoped
            // search returns nothing. Without a projectId, every tenant project is searched.
            var projectIds = projectId.HasValue
                ? projects.Where(p => p.ProjectId == projectId.Value).Select(p => p.ProjectId).ToHashSet()
                : projects.Select(p => p.ProjectId).ToHashSet();

            // Run searches in parallel tasks
            var searchTasks = new List<Task<List<SearchResultItem>>>();

            // The per-type methods are synchronous, so each is queued with Task.Run. The tasks
            // only read searchTerm, projectIds and projectLookup, and each one builds and returns
            // its own list.
            if (typesToSearch.Contains("Project"))
                searchTasks.Add(Task.Run(() => SearchProjects(tenantId, searchTerm, projectId)));

            if (typesToSearch.Contains("Investigation"))
                searchTasks.Add(Task.Run(() => SearchInvestigations(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("Notebook"))
                searchTasks.Add(Task.Run(() => SearchNotebooks(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("Block"))
                searchTasks.Add(Task.Run(() => SearchBlocks(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("Dashboard"))
                searchTasks.Add(Task.Run(() => SearchDashboards(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("DashboardPanel"))
                searchTasks.Add(Task.Run(() => SearchDashboardPanels(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("Dataset"))
                searchTasks.Add(Task.Run(() => SearchDatasets(projectIds, projectLookup, searchTerm)));

            // Enrichments and apps are searched by tenant rather than by project set, so a
            // projectId argument does not narrow them.
            if (typesToSearch.Contains("Enrichment"))
                searchTasks.Add(Task.Run(() => SearchEnrichments(tenantId, searchTerm)));

            if (typesToSearch.Contains("Action"))
                searchTasks.Add(Task.Run(() => SearchActions(projectIds, projectLookup, searchTerm)));

            if (typesToSearch.Contains("App"))
                searchTasks.Add(Task.Run(() => SearchApps(tenantId, searchTerm)));

            // Each per-type method catches its own exceptions, so a failure in one type shows up
            // as an empty list rather than faulting WhenAll and the whole request. If no type was
            // selected, the task list is empty and WhenAll completes with an empty array, which
            // gives zero results.
            var results = await Task.WhenAll(searchTasks);
            // Lists are concatenated in task order. Before sorting, results are grouped by type in
            // the order the branches above were added.
            var allResults = results.SelectMany(r => r).ToList();

            // Count by type before pagination
            var countsByType = allResults
                .GroupBy(r => r.EntityType)
                .ToDictionary(g => g.Key, g => g.Count());

            // Rank: matches on Name or Title first, then by date modified descending
            var ranked = allResults
                .OrderByDescending(r => r.MatchedFields.Contains("Name") || r.MatchedFields.Contains("Title"))
                .ThenByDescending(r => r.DateModified ?? DateTime.MinValue)
                .ToList();

            // The ranking above sorts true before false in descending order. Items whose
            // MatchedFields include Name or Title come first, while an item matched only on
            // Description or OperatorName falls behind. Within each group the newest DateModified
            // comes first, and a null date sorts last. TotalCount is the number of all matches,
            // not the size of the page.
            var totalCount = ranked.Count;

            // Paginate
            var paginated = ranked
                .Skip((page - 1) * pageSize)
                .Take(pageSize)
                .ToList();

            // Pagination skips (page - 1) * pageSize items. Page 3 with pageSize 20 skips 40 and
            // returns items 41 to 60. A page past the end returns an empty Results list, while
            // TotalCount and CountsByType still describe every match. CountsByType only has keys
            // for types with at least one hit, and Query returns the caller's original untrimmed
            // input.
            return new SearchResponse
            {
                Results = paginated,
                TotalCount = totalCount,
                Page = page,
                PageSize = pageSize,
                CountsByType = countsByType,
                Query = query
            };
        }

        /// <summary>
        /// Initialize full permissions on the database service.
        /// </summary>
        public void InitializeFullPermissions()
        {
            // Passes null straight to the database service. Nothing in this class calls this
            // method, so SearchAsync does not depend on it having run.
            _dbService.InitFullPermissions(null);
        }

        /// <summary>
        /// Resolves which entity types to search from the caller's filter list.
        /// </summary>
        private HashSet<string> GetEntityTypesToSearch(string[]? filters)
        {
            // A null or empty filter means search everything, and the shared static set is
            // returned as is.
            if (filters == null || filters.Length == 0)
            {
                return AllEntityTypes;
            }

            // Drops names not in AllEntityTypes and collapses duplicates. For example, ["Block",
            // "Block", "Foo"] gives {"Block"}, and a filter made only of unknown names gives an
            // empty set and no results.
            return new HashSet<string>(filters.Where(f => AllEntityTypes.Contains(f)));
        }

        // --- Per-type search methods ---

        private List<SearchResultItem> SearchProjects(Guid tenantId, string searchTerm, Guid? projectIdFilter)
        {
            // Any exception below discards the results gathered so far, so the whole Project type
            // reports zero hits.
            try
            {
                // Reloads the tenant's projects itself instead of taking the set built in
                // SearchAsync. It then applies the same optional projectId filter, which gives the
                // same scope.
                var projects = _dbService.Database.Projects.GetTenantProjects(tenantId);
                if (projectIdFilter.HasValue)
                {
                    projects = projects.Where(p => p.ProjectId == projectIdFilter.Value).ToArray();
                }

                var results = new List<SearchResultItem>();
                foreach (var p in projects)
                {
                    var matches = new List<string>();
                    // The "?." and "== true" pattern treats a null field as no match. Matching is
                    // a substring test on lowercased text, so the term "ana" matches the name
                    // "Data Analysis".
                    if (p.Name?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                    if (p.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                    // An entity is returned once, however many fields matched. MatchedFields lists
                    // every field that hit, and ranking in SearchAsync reads that list.
                    if (matches.Count > 0)
                    {
                        // For a project, EntityId, ProjectId and ProjectName all describe the
                        // project itself, and ParentId is its tenant.
                        results.Add(new SearchResultItem
                        {
                            EntityType = "Project",
                            EntityId = p.ProjectId,
                            Name = p.Name ?? "",
                            Description = p.Description,
                            ProjectId = p.ProjectId,
                            ProjectName = p.Name,
                            ParentId = p.TenantId,
                            DateModified = p.DateModified,
                            MatchedFields = matches
                        });
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                // Logs with the current method's name appended and returns an empty list, so the
                // search for the other types still completes.
                Serilog.Log.Error(ex, $"Error searching projects: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Walks the project ids one at a time and loads every investigation in each, so the work
        /// grows with the number of projects in scope.
        /// </summary>
        private List<SearchResultItem> SearchInvestigations(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var investigations = _dbService.Database.Investigations.GetAllInvestigations(projId);
                    // Every id in projectIds comes from the same project list as the lookup, so
                    // the empty-string default only guards the call.
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var inv in investigations)
                    {
                        var matches = new List<string>();
                        if (inv.InvestigationName?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                        if (inv.InvestigationDescription?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                        if (matches.Count > 0)
                        {
                            // ParentId for an investigation is its DatasetId, not its project.
                            // ProjectId carries the project from the outer loop.
                            results.Add(new SearchResultItem
                            {
                                EntityType = "Investigation",
                                EntityId = inv.InvestigationId,
                                Name = inv.InvestigationName ?? "",
                                Description = inv.InvestigationDescription,
                                ProjectId = projId,
                                ProjectName = pName,
                                ParentId = inv.DatasetId,
                                DateModified = inv.DateModified,
                                MatchedFields = matches
                            });
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching investigations: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Reaches notebooks by loading every investigation of each project and then every notebook
        /// of each investigation. This means one notebook query per investigation.
        /// </summary>
        private List<SearchResultItem> SearchNotebooks(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var investigations = _dbService.Database.Investigations.GetAllInvestigations(projId);
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var inv in investigations)
                    {
                        // Uses the notebook fetch that leaves out thumbnails, since only names,
                        // descriptions and dates are compared here.
                        var notebooks = _dbService.Database.Notebooks.GetAllNotebooksWithoutThumbnails(inv.InvestigationId);
                        foreach (var nb in notebooks)
                        {
                            var matches = new List<string>();
                            if (nb.Name?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                            if (nb.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                            if (matches.Count > 0)
                            {
                                results.Add(new SearchResultItem
                                {
                                    EntityType = "Notebook",
                                    EntityId = nb.NotebookId,
                                    Name = nb.Name ?? "",
                                    Description = nb.Description,
                                    ProjectId = projId,
                                    ProjectName = pName,
                                    ParentId = inv.InvestigationId,
                                    DateModified = nb.DateModified,
                                    MatchedFields = matches
                                });
                            }
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching notebooks: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Loads blocks per project and tests three fields: the title, the description and the
        /// operator name.
        /// </summary>
        private List<SearchResultItem> SearchBlocks(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var blocks = _dbService.Database.Blocks.GetBlocksFromProject(projId);
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var block in blocks)
                    {
                        var matches = new List<string>();
                        // Blocks report their title match as "Title", which the ranking treats the
                        // same as "Name". A hit on OperatorName alone does not lift a block in the
                        // ranking.
                        if (block.BlockTitle?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Title");
                        if (block.BlockDescription?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");
                        if (block.BlockOperatorName?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("OperatorName");

                        if (matches.Count > 0)
                        {
                            results.Add(new SearchResultItem
                            {
                                EntityType = "Block",
                                EntityId = block.BlockId,
                                Name = block.BlockTitle ?? "",
                                Description = block.BlockDescription,
                                ProjectId = projId,
                                ProjectName = pName,
                                ParentId = block.NotebookId,
                                DateModified = block.DateModified,
                                MatchedFields = matches
                            });
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching blocks: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        private List<SearchResultItem> SearchDashboards(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    // Waits synchronously on the async dashboard fetch, because this method is
                    // synchronous and runs on the Task.Run worker started in SearchAsync.
                    var dashboards = _dbService.Database.Dashboards.GetAllDashboardsAsync(projId).GetAwaiter().GetResult();
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var dash in dashboards)
                    {
                        var matches = new List<string>();
                        if (dash.Name?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                        if (dash.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                        if (matches.Count > 0)
                        {
                            results.Add(new SearchResultItem
                            {
                                EntityType = "Dashboard",
                                EntityId = dash.DashboardId,
                                Name = dash.Name ?? "",
                                Description = dash.Description,
                                ProjectId = projId,
                                ProjectName = pName,
                                ParentId = projId,
                                DateModified = dash.DateModified,
                                MatchedFields = matches
                            });
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching dashboards: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Loads each project's dashboards and then the panels of each dashboard, so dashboards are
        /// fetched a second time when both Dashboard and DashboardPanel are searched.
        /// </summary>
        private List<SearchResultItem> SearchDashboardPanels(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var dashboards = _dbService.Database.Dashboards.GetAllDashboardsAsync(projId).GetAwaiter().GetResult();
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var dash in dashboards)
                    {
                        var panels = _dbService.Database.DashboardPanels.GetDashBoardsPanels(dash.DashboardId);
                        foreach (var panel in panels)
                        {
                            var matches = new List<string>();
                            if (panel.Title?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Title");
                            // Reads the panel's Descrition property and reports a hit there under
                            // the field name "Description".
                            if (panel.Descrition?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                            if (matches.Count > 0)
                            {
                                results.Add(new SearchResultItem
                                {
                                    EntityType = "DashboardPanel",
                                    EntityId = panel.DashboardPanelId,
                                    Name = panel.Title ?? "",
                                    Description = panel.Descrition,
                                    ProjectId = projId,
                                    ProjectName = pName,
                                    ParentId = dash.DashboardId,
                                    DateModified = panel.DateModified,
                                    MatchedFields = matches
                                });
                            }
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching dashboard panels: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Searches the datasets of each project in scope. ParentId is set to the project.
        /// </summary>
        private List<SearchResultItem> SearchDatasets(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var datasets = _dbService.Database.Datasets.GetAllDatasetsForProject(projId);
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var ds in datasets)
                    {
                        var matches = new List<string>();
                        if (ds.DatasetName?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                        if (ds.DatasetDescription?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                        if (matches.Count > 0)
                        {
                            results.Add(new SearchResultItem
                            {
                                EntityType = "Dataset",
                                EntityId = ds.DatasetId,
                                Name = ds.DatasetName ?? "",
                                Description = ds.DatasetDescription,
                                ProjectId = projId,
                                ProjectName = pName,
                                ParentId = projId,
                                DateModified = ds.DateModified,
                                MatchedFields = matches
                            });
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching datasets: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Searches enrichments owned by the tenant. Results carry no project, so ProjectId and
        /// ProjectName stay null and ParentId is the tenant id.
        /// </summary>
        private List<SearchResultItem> SearchEnrichments(Guid tenantId, string searchTerm)
        {
            try
            {
                // Loads the tenant's enrichments in a single call, so projectId has no effect on
                // this type.
                var enrichments = _dbService.Database.Enrichments.GetTenantEnrichments(tenantId);
                var results = new List<SearchResultItem>();

                foreach (var enr in enrichments)
                {
                    var matches = new List<string>();
                    if (enr.Name?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                    if (enr.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                    if (matches.Count > 0)
                    {
                        results.Add(new SearchResultItem
                        {
                            EntityType = "Enrichment",
                            EntityId = enr.EnrichmentId,
                            Name = enr.Name ?? "",
                            Description = enr.Description,
                            ProjectId = null,
                            ProjectName = null,
                            ParentId = tenantId,
                            DateModified = enr.DateModified,
                            MatchedFields = matches
                        });
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching enrichments: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Searches the actions of each project in scope, passing true as the second argument of
        /// GetForProject. ParentId is set to the project.
        /// </summary>
        private List<SearchResultItem> SearchActions(HashSet<Guid> projectIds, Dictionary<Guid, string> projectLookup, string searchTerm)
        {
            try
            {
                var results = new List<SearchResultItem>();

                foreach (var projId in projectIds)
                {
                    var actions = _dbService.Database.Actions.GetForProject(projId, true);
                    var pName = projectLookup.GetValueOrDefault(projId, "");

                    foreach (var act in actions)
                    {
                        var matches = new List<string>();
                        if (act.ActionName?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                        if (act.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                        if (matches.Count > 0)
                        {
                            results.Add(new SearchResultItem
                            {
                                EntityType = "Action",
                                EntityId = act.ActionId,
                                Name = act.ActionName ?? "",
                                Description = act.Description,
                                ProjectId = projId,
                                ProjectName = pName,
                                ParentId = projId,
                                DateModified = act.DateModified,
                                MatchedFields = matches
                            });
                        }
                    }
                }

                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching actions: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }

        /// <summary>
        /// Searches apps owned by the tenant. Like enrichments, apps ignore projectId and carry a
        /// null ProjectId on results.
        /// </summary>
        private List<SearchResultItem> SearchApps(Guid tenantId, string searchTerm)
        {
            try
            {
                var apps = _dbService.Database.MindizeApps.GetTenantApps(tenantId);
                var results = new List<SearchResultItem>();

                foreach (var app in apps)
                {
                    var matches = new List<string>();
                    if (app.Name?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Name");
                    if (app.Description?.ToLowerInvariant().Contains(searchTerm) == true) matches.Add("Description");

                    if (matches.Count > 0)
                    {
                        results.Add(new SearchResultItem
                        {
                            EntityType = "App",
                            EntityId = app.AppId,
                            Name = app.Name ?? "",
                            Description = app.Description,
                            ProjectId = null,
                            ProjectName = null,
                            ParentId = app.TenantId,
                            DateModified = app.DateModified,
                            MatchedFields = matches
                        });
                    }
                }

                // ParentId comes from the app's own TenantId field rather than from the tenantId
                // argument used to load it.
                return results;
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error searching apps: {System.Reflection.MethodBase.GetCurrentMethod()?.Name}");
                return new List<SearchResultItem>();
            }
        }
    }
}
