using Newtonsoft.Json;
using Serilog;
using System.Reflection;
using valdetor.Api.Dto;
using valdetor.DatabaseRepository.Implementation;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Studio.DatasetPipelines;
using valdetor.Studio.Datasets;
using valdetor.SolutionIO.Helpers;


namespace jalleTia
{
	/// <summary>
	/// Maps the database pipeline, selector, enrichment, notebook and block rows to their runtime
	/// objects and back. Loading an enrichment can also write rows, because it adds a missing
	/// engine settings notebook.
	/// </summary>
	public class DatasetPipelineIO
	{

		#region Task Names

		public const string Processing = "Processing";

		#endregion


		public ValdetorDatabase Database { get; set; }


		public DatasetPipelineIO(ValdetorDatabase database)
		{
			Database = database;
		}



		public DatasetPipeline LoadPipeline(Guid pipelineId)
		{
			// Returns null only when the pipeline row is missing. A missing enrichment, selector,
			// project or tenant throws instead, so callers that loop over pipelines must expect
			// exceptions.
			DatasetPipeline datasetPipeline = new DatasetPipeline();
			TblDatasetPipeline tblDatasetPipeline = Database.DatasetPipelines.GetPipeline(pipelineId);
			if (tblDatasetPipeline == null)
				return null;

			datasetPipeline.DatasetPipelineId = tblDatasetPipeline.DatasetPipelineId;
			datasetPipeline.CreatedBy = tblDatasetPipeline.CreatedBy;
			datasetPipeline.CreatedDate = tblDatasetPipeline.CreatedDate;
			datasetPipeline.TargetDatasetId = tblDatasetPipeline.TargetDatasetId;		// infomational only. You have to call CreateTargetDatasetFromSourceIfMissing to create a missing target dataset.
			datasetPipeline.Name = tblDatasetPipeline.Name;
			datasetPipeline.Description = tblDatasetPipeline.Description;
			datasetPipeline.Selector = LoadSelector(tblDatasetPipeline.SelectorId);
			datasetPipeline.TenantId = tblDatasetPipeline.TenantId;
			datasetPipeline.EnrichmentId = tblDatasetPipeline.EnrichmentId;
			datasetPipeline.Enrichment = LoadEnrichment(tblDatasetPipeline.EnrichmentId);
			ArgumentNullException.ThrowIfNull(datasetPipeline.Enrichment, "pipeline.Enrichment");
			ArgumentNullException.ThrowIfNull(datasetPipeline.Selector, "pipeline.Selector");
			// These two assignments replace the ids LoadEnrichment read from the enrichment row,
			// so the pipeline's target and the selector's dataset take precedence. They must stay
			// after the null checks.
			datasetPipeline.Enrichment.TargetDatasetId = tblDatasetPipeline.TargetDatasetId;
			datasetPipeline.Enrichment.OriginalDatasetId = datasetPipeline.Selector.DatasetId;

			// Depends on OriginalDatasetId having just been set from the selector.
			TblProject tblProject = Database.Datasets.GetProjectFromDataset(datasetPipeline.Enrichment.OriginalDatasetId);
			ArgumentNullException.ThrowIfNull(tblProject, "tblProject");
			datasetPipeline.ProjectId = tblProject.ProjectId;

			TblTenant tblTenant = Database.Tenants.GetTenantById(datasetPipeline.TenantId);
			ArgumentNullException.ThrowIfNull(tblTenant, "tblTenant");
			datasetPipeline.TenantName = tblTenant.Name;

			// The target dataset may not exist yet, because CreatePipelineStructure only reserves
			// its id. In that case ProcessName stays unset.
			TblDataset targetDataset = Database.Datasets.Get(datasetPipeline.TargetDatasetId);
			if (targetDataset != null)
				datasetPipeline.ProcessName = targetDataset.ProcessName;

			return datasetPipeline;
		}

		public List<DatasetPipeline> LoadTenantPipelines( Guid tenantId )
		{
			var tblPipelines = Database.DatasetPipelines.GetAllTenantPipelines(tenantId);
			if (tblPipelines == null)
				return new List<DatasetPipeline>();

			List<DatasetPipeline> result = new List<DatasetPipeline>();
			foreach (var pipeline in tblPipelines)
			{
				// An exception from any single pipeline ends the whole call. Only a missing
				// pipeline row is skipped.
				var datasetConfiguration = LoadPipeline(pipeline.DatasetPipelineId);
				if (datasetConfiguration != null)
					result.Add(datasetConfiguration);
			}

			return result;
		}



		/// <summary>
		/// Does nothing if the target already exists or the source is missing. The new dataset
		/// takes the target id, so the pipeline's TargetDatasetId resolves to it afterwards.
		/// </summary>
		public void CreateTargetDatasetFromSourceIfMissing(Guid targetDatasetId, Guid sourceDatasetId)
		{
			var tblDataset = Database.Datasets.Get(targetDatasetId);
			if (tblDataset != null)
				return;
			TblDataset sourceDataset = Database.Datasets.Get(sourceDatasetId);
			if (sourceDataset == null)
				return;
			string name = sourceDataset.DatasetName + " - Enriched";
			var existingDataset = Database.Datasets.Find(sourceDataset.ProjectId, name);
			// The name is unique within the source's project. The index is raised before it is
			// used, so the names run "X - Enriched", then "X - Enriched 2", then "X - Enriched 3",
			// and never "X - Enriched 1".
			int enrichedNameIndex = 1;
			while (existingDataset != null)
			{
				enrichedNameIndex++;
				name = $"{sourceDataset.DatasetName} - Enriched {enrichedNameIndex}";
				existingDataset = Database.Datasets.Find(sourceDataset.ProjectId, name);
			}

			var dataset = new TblDataset
			{
				DatasetId = targetDatasetId,
				ActivityColumnName = sourceDataset.ActivityColumnName,
				BinaryFileSize = 0,
				CaseIdColumnName = sourceDataset.CaseIdColumnName,
				CreatedBy = sourceDataset.CreatedBy,
				DatasetName = name,
				DateCreated = DateTime.UtcNow,
				BeginTimeColumnName = sourceDataset.BeginTimeColumnName,
				ExpectedOrderColumnName = sourceDataset.ExpectedOrderColumnName,
				IsLocalTime = sourceDataset.IsLocalTime,
				OriginalFileName = "",
				ProcessAttributeVersion = 0,
				ProcessName = sourceDataset.ProcessName,
				ProjectId = sourceDataset.ProjectId,
				ResourceColumnName = sourceDataset.ResourceColumnName,
				Source = "Pipeline",
				TimeColumnName = sourceDataset.TimeColumnName,
				UseDateOnlySorting = sourceDataset.UseDateOnlySorting,
				UseOnlyEventColumns = sourceDataset.UseOnlyEventColumns,
				FormatVersion = 3		// we don't upgrade the original dataset, so we just assume it is the avro version.
			};
			Database.Datasets.Add(dataset);
		}




		/// <summary>
		/// Returns null when the selector or its dataset is missing, and LoadPipeline then throws.
		/// UseDateOnlySorting comes from the dataset rather than the selector row.
		/// </summary>
		private DatasetSelector LoadSelector(Guid selectorId)
		{
			var tblDatasetSelector = Database.DatasetSelectors.GetSelector(selectorId);
			if (tblDatasetSelector == null)
				return null;

			var originalDataset = Database.Datasets.Get(tblDatasetSelector.DatasetId);

			if (tblDatasetSelector != null && originalDataset != null)
			{
				DatasetSelector selector = new DatasetSelector()
				{
					DatasetId = tblDatasetSelector.DatasetId,
					CreatedBy = tblDatasetSelector.CreatedBy,
					CreatedDate = tblDatasetSelector.CreatedDate,
					DatasetSelectorId = tblDatasetSelector.DatasetSelectorId,
					HistoryDatetime = tblDatasetSelector.HistoryDatetime,
					HistoryDayOffset = tblDatasetSelector.HistoryDayOffset,
					UseDateOnlySorting = originalDataset.UseDateOnlySorting
				};

				// The tenant is resolved from the selector's dataset, not from the pipeline's
				// TenantId.
				var tblTenant = Database.Datasets.GetTenantFromDataset(selector.DatasetId);
				if (tblTenant == null)
				{
					throw new ArgumentException($"Couldn't find the tenant for the dataset with id: {selector.DatasetId}");
				}

				// Get the main tenant timezone for the pipeline.
				var timeZoneName = Database.TenantSettings.GetSettingWithInheritance(tblTenant.TenantId, "MainTimeZone");

				Log.Information("DatasetPipelineIO:Setting Main Time Zone for Tenant: " + timeZoneName);
				selector.Tenant = new TenantInfo
				{
					TenantId = tblTenant.TenantId,
					Name = tblTenant.Name,
					AesEncryptionKey = tblTenant.AesEncryptionKey,
					AesEncryptionIv = tblTenant.AesEncryptionIv,
					TimeZoneName = timeZoneName
				};

				return selector;
			}

			return null;
		}

		/// <summary>
		/// Returns null only when the enrichment row is missing. A missing source dataset throws.
		/// Loading may insert an "Engine Controlled" notebook with a Trim block.
		/// </summary>
		public ValdetorEnrichment LoadEnrichment(Guid enrichmentId)
		{
			TblEnrichment tblEnrichment = Database.Enrichments.GetEnrichment(enrichmentId);
			if (tblEnrichment == null)
				return null;

			// Ensure engine-controlled settings notebook exists before loading
			EnsureEngineSettingsNotebookExists(enrichmentId, tblEnrichment.CreatedBy);

			var tblOriginalDataset = Database.Enrichments.GetSourceDataset(tblEnrichment);
			ArgumentNullException.ThrowIfNull(tblOriginalDataset, "sourceDataset");

			var tblTargetDataset = Database.Enrichments.GetTargetDataset(tblEnrichment);

			ValdetorEnrichment enrichment = new ValdetorEnrichment(tblEnrichment.Name)
			{
				EnrichmentId = tblEnrichment.EnrichmentId,
				DateCreated = tblEnrichment.DateCreated,
				CreatedByUserId = tblEnrichment.CreatedBy,
				DateModified = tblEnrichment.DateModified,
				Description = tblEnrichment.Description,
				ModifiedByUserId = tblEnrichment.ModifiedBy,
				OriginalDatasetId = tblOriginalDataset.DatasetId,
			};

			if (tblTargetDataset != null)
			{
				enrichment.TargetDatasetId = tblTargetDataset.DatasetId;
				enrichment.TargetDatasetName = tblTargetDataset.DatasetName;
			}

			// This read comes after EnsureEngineSettingsNotebookExists, so a notebook it has just
			// added is included.
			var tblNotebooks = Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(enrichmentId);

			List<ValdetorEnrichmentNotebook> notebooks = new List<ValdetorEnrichmentNotebook>();

			foreach (var tblNotebook in tblNotebooks)
			{
				var notebook = LoadEnrichmentNotebook(tblNotebook, enrichment);
				if (notebook != null)
					notebooks.Add(notebook);
			}
			enrichment.NotebookList.AddRange(notebooks);

			return enrichment;
		}


		public async Task<ValdetorEnrichment[]> LoadProjectEnrichmentsAsync(Guid projectId)
		{
			var tblEnrichments = await Database.Enrichments.GetEnrichmentsForProjectAsync(projectId);
			if (tblEnrichments == null)
				return [];

			var result = new List<ValdetorEnrichment>();

			foreach (var tblEnrichment in tblEnrichments )
			{
				var enrichment = LoadEnrichment(tblEnrichment.EnrichmentId);
				if (enrichment != null)
					result.Add(enrichment);
			}

			return result.ToArray();
		}


		/// <summary>
		/// Blocks are loaded only for notebooks with EngineGenerated false. Blocks whose operator
		/// cannot be created are left out and only logged, so they are absent from the in-memory
		/// notebook.
		/// </summary>
		private ValdetorEnrichmentNotebook LoadEnrichmentNotebook(TblEnrichmentNotebook tblNotebook, ValdetorEnrichment enrichment)
		{
			ValdetorEnrichmentNotebook notebook = new ValdetorEnrichmentNotebook();
			notebook.EnrichmentNotebookId = tblNotebook.EnrichmentNotebookId;
			notebook.Enrichment = enrichment;
			notebook.EngineGenerated = tblNotebook.EngineGenerated;
			notebook.DateCreated = tblNotebook.DateCreated;
			notebook.DateModified = tblNotebook.DateModified;
			notebook.Description = tblNotebook.Description;
			notebook.Name = tblNotebook.Name;
			notebook.NotebookOrder = tblNotebook.NotebookOrder;
			notebook.NotebookType = tblNotebook.NotebookType;

			// Only load blocks for non-engine-generated notebooks
			if (!notebook.EngineGenerated)
			{
				var tblBlocks = Database.EnrichmentBlocks.GetBlocksInOrder(notebook.EnrichmentNotebookId);
				List<EnrichmentBlock> blocks = new List<EnrichmentBlock>();

				foreach (var tblBlock in tblBlocks)
				{
					var enrichmentOperator = GenerateOperator(tblBlock);

					if (enrichmentOperator != null)
					{
						// A null OperatorSettings leaves the operator on its constructor defaults.
						if (tblBlock.OperatorSettings != null)
							enrichmentOperator.LoadSettingsFromText(tblBlock.OperatorSettings);

						var block = new EnrichmentBlock
						{
							CreatedBy = tblBlock.CreatedBy,
							DateCreated = tblBlock.DateCreated,
							DateModified = tblBlock.DateModified,
							Description = tblBlock.Description,
							EnrichmentBlockId = tblBlock.EnrichmentBlockId,
							ModifiedBy = tblBlock.ModifiedBy,
							Order = tblBlock.BlockOrder,
							Title = tblBlock.Title,
							OperatorName = tblBlock.OperatorName,
							OperatorType = tblBlock.OperatorType,
							Operator = enrichmentOperator,
							IsDisabled = tblBlock.IsDisabled,
							LastExecutionStatus = tblBlock.LastExecutionStatus,
							LastErrorMessage = tblBlock.LastErrorMessage,
							LastExecuted = tblBlock.LastExecuted
						};
						blocks.Add(block);
					}
					else
					{
						Log.Warning($"LoadEnrichmentNotebook: Failed to create operator '{tblBlock.OperatorName}' for block '{tblBlock.Title}' - block will be skipped");
					}
				}
				notebook.ReplaceBlocks(blocks.ToArray());
			}

			return notebook;
		}

		/// <summary>
		/// Returns null both when no pipeline exists and when loading throws; the error is only
		/// logged.
		/// </summary>
		public DatasetPipeline GetDatasetPipeline(Guid datasetId)
		{
			try
			{
				var tblDatasetPipeline = Database.DatasetPipelines.GetPipelineFromDataset(datasetId);
				if (tblDatasetPipeline == null)
					return null;

				return LoadPipeline(tblDatasetPipeline.DatasetPipelineId);
			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}

			return null;
		}

		/// <summary>
		/// Gets all pipelines that use a specific dataset as their source
		/// </summary>
		/// <param name="originalDatasetId">The dataset id to find pipelines for</param>
		/// <returns>Collection of DatasetPipeline objects that have this dataset as their source</returns>
		public IEnumerable<DatasetPipeline> GetDatasetPipelinesForOriginalDataset(Guid originalDatasetId)
		{
			try
			{
				// Any exception, even after some pipelines have loaded, discards them all and
				// returns an empty sequence.
				var tblPipeline = Database.DatasetPipelines.GetAllPipelinesForOriginalDataset(originalDatasetId);
				if (tblPipeline != null && tblPipeline.Any())
				{
					List<DatasetPipeline> pipelines = new List<DatasetPipeline>();
					foreach ( var sourcePipeline in tblPipeline )
					{
						var pipeline = LoadPipeline(sourcePipeline.DatasetPipelineId);
						if (pipeline is not null)
							pipelines.Add(pipeline);
					}

					return pipelines;
				}

			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}

			return Enumerable.Empty<DatasetPipeline>();
		}


		/// <summary>
		/// Lazy-loaded operator type cache. Built on first call to GenerateOperator using reflection
		/// over AppDomain assemblies.
		/// </summary>
		private static readonly Lazy<Dictionary<string, System.Type>> _operatorTypeCache = new(BuildOperatorTypeCache);

		private static readonly System.Type _enrichmentAssemblyAnchor = typeof( valdetor.Engine.Enrichment.OperatorPredictedRemainingTimeML );

		/// <summary>
		/// Builds the operator type cache by scanning all loaded valdetor assemblies once.
		/// Called lazily on first GenerateOperator call.
		/// </summary>
		private static Dictionary<string, System.Type> BuildOperatorTypeCache()
		{
			// Keys are short type names compared case-insensitively. If two operator types share a
			// name, the one scanned last replaces the earlier one.
			var cache = new Dictionary<string, System.Type>(StringComparer.OrdinalIgnoreCase);
			// Only assemblies already loaded whose full name contains "valdetor" (case-sensitive)
			// are scanned. The cache is built once, so operators in assemblies loaded later are
			// found only by the fallback scan in GenerateOperator.
			var valdetorAssemblies = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => a.FullName != null && a.FullName.Contains("valdetor"))
					.ToList();

			foreach (var assembly in valdetorAssemblies)
			{
				try
				{
					foreach (var type in assembly.GetTypes())
					{
						if (typeof(IEnrichmentOperator).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
						{
							cache[type.Name] = type;
						}
					}
				}
				catch (ReflectionTypeLoadException ex)
				{
					// Some assemblies may have types that fail to load - use what we could load
					if (ex.Types != null)
					{
						// Types that failed to load are null entries in ex.Types, so they are
						// skipped.
						foreach (var type in ex.Types)
						{
							if (type != null && typeof(IEnrichmentOperator).IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract)
							{
								cache[type.Name] = type;
							}
						}
					}
				}
				catch
				{
					// Ignore assemblies that can't be scanned
				}
			}

			Log.Debug($"BuildOperatorTypeCache: Cached {cache.Count} operator types");
			return cache;
		}

		/// <summary>
		/// Returns null for a null block, an empty operator name or an unknown operator. Instances
		/// are made with Activator.CreateInstance, so operators need a public parameterless
		/// constructor.
		/// </summary>
		public static IEnrichmentOperator GenerateOperator( TblEnrichmentBlock tblBlock )
		{
			var operatorName = tblBlock?.OperatorName;

			if (string.IsNullOrEmpty(operatorName))
			{
				Log.Warning("GenerateOperator: OperatorName is null or empty");
				return null;
			}

			// Try cache first (O(1) lookup)
			if (_operatorTypeCache.Value.TryGetValue(operatorName, out var cachedType))
			{
				try
				{
					// If this constructor throws, the error is logged and the fallback scan runs.
					// That scan finds the same type when the case matches and rethrows the
					// failure.
					var cachedInstance = Activator.CreateInstance(cachedType) as IEnrichmentOperator;
					if (cachedInstance != null)
					{
						Log.Debug($"GenerateOperator: Created '{operatorName}' from cache");
						return cachedInstance;
					}
				}
				catch (Exception ex)
				{
					Log.Error(ex, $"GenerateOperator: Failed to instantiate cached type '{cachedType.FullName}'");
				}
			}

			// Fallback: scan assemblies (handles cases where cache missed it)
			Log.Debug($"GenerateOperator: '{operatorName}' not in cache, scanning assemblies");
			// Unlike the cache, this scan covers every loaded assembly and matches names
			// case-sensitively. It also accepts types that do not implement IEnrichmentOperator,
			// which are logged and passed over.
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					foreach (var type in assembly.GetTypes())
					{
						if (type.Name == operatorName)
						{
							try
							{
								var instance = Activator.CreateInstance(type) as IEnrichmentOperator;
								if (instance != null)
								{
									Log.Debug($"GenerateOperator: Created '{operatorName}' via fallback scan");
									return instance;
								}
								else
								{
									Log.Warning($"GenerateOperator: Type '{type.FullName}' doesn't implement IEnrichmentOperator");
								}
							}
							catch (Exception ex)
							{
								Log.Error(ex, $"GenerateOperator: Failed to instantiate '{type.FullName}'");
								// A constructor failure in the fallback scan propagates to the
								// caller instead of yielding null.
								throw;
							}
						}
					}
				}
				catch (ReflectionTypeLoadException ex)
				{
					if (ex.Types != null)
					{
						foreach (var type in ex.Types)
						{
							if (type != null && type.Name == operatorName)
							{
								try
								{
									// Here a failing constructor is swallowed silently and the
									// scan moves on.
									return Activator.CreateInstance(type) as IEnrichmentOperator;
								}
								catch { }
							}
						}
					}

					if (assembly.FullName != null && !assembly.FullName.StartsWith("System.") && !assembly.FullName.StartsWith("Microsoft."))
					{
						Log.Debug($"ReflectionTypeLoadException scanning {assembly.GetName().Name}");
					}
				}
				catch
				{
					// Ignore assemblies that can't be scanned
				}
			}

			Log.Warning($"GenerateOperator: Could not find operator '{operatorName}' in any loaded assembly");
			return null;
		}

		/// <summary>
		/// Creates the pipeline structure (enrichment, dataset, pipeline) for a dataset without executing blocks.
		/// This allows the UI to open immediately while enrichment runs asynchronously.
		/// </summary>
		/// <param name="datasetId">The dataset id to process</param>
		/// <param name="userId">The user id for audit trail</param>
		/// <returns>PipelineCreateResult with the created pipeline structure</returns>
		public PipelineCreateResult CreatePipelineStructure(Guid datasetId, Guid? userId)
		{
			// Rows are added one at a time. An exception part way returns HasError, but rows
			// already added stay in the database.
			try
			{
				var originalDataset = Database.Datasets.Get(datasetId);
				if (originalDataset is null)
				{
					return new PipelineCreateResult
					{
						HasError = true,
						ErrorMessage = $"The dataset with id: {datasetId} doesn't exist."
					};
				}

				var tenant = Database.Datasets.GetTenantFromDataset(datasetId);
				if (tenant is null)
				{
					return new PipelineCreateResult
					{
						HasError = true,
						ErrorMessage = $"Couldn't find the tenant for the dataset with id: {datasetId}"
					};
				}

				// Create enrichment with process attributes notebook
				TblEnrichment tblEnrichment = new TblEnrichment
				{
					EnrichmentId = Guid.NewGuid(),
					CreatedBy = userId,
					Description = "Default enrichment for dataset: " + originalDataset.DatasetName,
					Name = originalDataset.DatasetName + " - Default",
					TenantId = tenant.TenantId,
					ProjectId = originalDataset.ProjectId
				};
				Database.Enrichments.Add(tblEnrichment);

				// Create "Engine Controlled" notebook for settings blocks (order 50 = runs at the very beginning, before "Before")
				CreateEngineSettingsNotebook(tblEnrichment.EnrichmentId, userId, originalDataset);

				// The "Before" (order 100) and "Standard" (order 200) notebooks exist only when
				// the dataset has a process name. The engine notebook at order 50 is created in
				// every case.
				if (!string.IsNullOrEmpty(originalDataset.ProcessName))
				{
					var beforeNotebook = new TblEnrichmentNotebook
					{
						NotebookOrder = 100,
						EnrichmentNotebookId = Guid.NewGuid(),
						EnrichmentId = tblEnrichment.EnrichmentId,
						Name = "Before"
					};
					Database.EnrichmentNotebooks.Add(beforeNotebook);

					var processAttributesNotebook = new TblEnrichmentNotebook
					{
						NotebookOrder = 200,
						EnrichmentNotebookId = Guid.NewGuid(),
						EnrichmentId = tblEnrichment.EnrichmentId,
						Name = "Standard",
						EngineGenerated = true
					};
					Database.EnrichmentNotebooks.Add(processAttributesNotebook);
				}

				// CleanUp and Conformance follow the others, each at an order of its own (a
				// notebook added later goes last among distinct orders).
				var cleanUpNotebook = new TblEnrichmentNotebook
				{
					NotebookOrder = 300,
					EnrichmentNotebookId = Guid.NewGuid(),
					EnrichmentId = tblEnrichment.EnrichmentId,
					Name = "CleanUp"
				};
				Database.EnrichmentNotebooks.Add(cleanUpNotebook);

				var conformanceNotebook = new TblEnrichmentNotebook
				{
					NotebookOrder = 400,
					EnrichmentNotebookId = Guid.NewGuid(),
					EnrichmentId = tblEnrichment.EnrichmentId,
					Name = "Conformance"
				};
				Database.EnrichmentNotebooks.Add(conformanceNotebook);

				// Create selector
				var tblDatasetSelector = new TblDatasetSelector
				{
					DatasetId = originalDataset.DatasetId,
					DatasetSelectorId = Guid.NewGuid()
				};
				Database.DatasetSelectors.Add(tblDatasetSelector);

				// Only the id is reserved here. No dataset row is written for it in this method.
				Guid outputDatasetId = Guid.NewGuid();

				TblDatasetPipeline tblDatasetPipeline = new TblDatasetPipeline
				{
					CreatedBy = userId,
					DatasetPipelineId = Guid.NewGuid(),
					Description = "Default pipeline for dataset: " + originalDataset.DatasetName,
					EnrichmentId = tblEnrichment.EnrichmentId,
					Name = originalDataset.DatasetName + " - Default",
					TargetDatasetId = outputDatasetId,
					SelectorId = tblDatasetSelector.DatasetSelectorId,
					TenantId = tenant.TenantId
				};
				Database.DatasetPipelines.Add(tblDatasetPipeline);

				Log.Information($"CreatePipelineStructure - Created pipeline {tblDatasetPipeline.DatasetPipelineId} for enrichment {tblEnrichment.EnrichmentId}");

				// The "Engine Controlled" notebook already exists at this point, so this load adds
				// no further notebook.
				var pipeline = LoadPipeline(tblDatasetPipeline.DatasetPipelineId);

				return new PipelineCreateResult
				{
					Success = true,
					EnrichmentId = tblEnrichment.EnrichmentId,
					TargetDatasetId = outputDatasetId,
					DatasetPipelineId = tblDatasetPipeline.DatasetPipelineId,
					Pipeline = pipeline
				};
			}
			catch (Exception ex)
			{
				Log.Error(ex, "CreatePipelineStructure - Error creating pipeline");
				return new PipelineCreateResult
				{
					HasError = true,
					ErrorMessage = ex.Message
				};
			}
		}

		/// <summary>
		/// Creates a pipeline for a dataset and runs it inline.
		/// First creates the pipeline structure (enrichment, dataset, pipeline) then executes all enrichment blocks.
		/// </summary>
		public async Task<PipelineRunResult> CreateAndRunPipelineInline(Guid datasetId, Guid? userId)
		{
			return await CreateAndRunPipelineInline(datasetId, userId, null, null);
		}

		/// <summary>
		/// Creates a pipeline for a dataset and runs it inline with progress callbacks.
		/// First creates the pipeline structure (enrichment, dataset, pipeline) then executes all enrichment blocks.
		/// </summary>
		/// <param name="datasetId">The dataset to process</param>
		/// <param name="userId">The user performing the action</param>
		/// <param name="onBlocksLoaded">Optional callback when blocks are loaded</param>
		/// <param name="onBlockProgress">Optional callback for each block execution progress</param>
		public async Task<PipelineRunResult> CreateAndRunPipelineInline(Guid datasetId, Guid? userId, Action<List<EnrichmentBlockProgress>> onBlocksLoaded, EnrichmentProgressCallback onBlockProgress)
		{
			Log.Information($"CreateAndRunPipelineInline - Starting for dataset {datasetId}");

			// Step 1: Create the pipeline structure
			var createResult = CreatePipelineStructure(datasetId, userId);
			// Both flags are checked because the error results set only HasError and leave Success
			// false.
			if (createResult.HasError || !createResult.Success)
			{
				return new PipelineRunResult
				{
					HasError = true,
					ErrorMessage = createResult.ErrorMessage ?? "Failed to create pipeline structure"
				};
			}

			// Step 2: Run the pipeline (executes all enrichment blocks)
			return await RunPipelineInline(createResult.DatasetPipelineId, onBlocksLoaded, onBlockProgress);
		}

		/// <summary>
		/// Runs a pipeline inline.
		/// </summary>
		public async Task<PipelineRunResult> RunPipelineInline(Guid pipelineId)
		{
			return await RunPipelineInline(pipelineId, null, null);
		}

		/// <summary>
		/// Runs a pipeline inline with progress callbacks.
		/// Delegates to DatasetPipelineHelper.RunPipeLine.
		/// </summary>
		/// <param name="pipelineId">The pipeline to run</param>
		/// <param name="onBlocksLoaded">Optional callback when blocks are loaded (for UI setup)</param>
		/// <param name="onBlockProgress">Optional callback for each block execution progress</param>
		public async Task<PipelineRunResult> RunPipelineInline(Guid pipelineId, Action<List<EnrichmentBlockProgress>> onBlocksLoaded, EnrichmentProgressCallback onBlockProgress)
		{
			Log.Information($"RunPipelineInline - Delegating to DatasetPipelineHelper.RunPipeLine for pipeline {pipelineId}");

			// Delegate to the centralized pipeline execution
			return await valdetor.SolutionIO.Helpers.DatasetPipelineHelper.RunPipeLine(Database, pipelineId, Guid.NewGuid(), null, null, onBlocksLoaded, onBlockProgress);
		}




		/// <summary>
		/// Does nothing if either argument is null. Rows are removed in this order: notebooks,
		/// enrichment, queue entry, selector, pipeline. The target dataset is not removed. An
		/// exception is only logged, and any later rows stay.
		/// </summary>
		public void Delete(DatasetPipeline pipeline, valdetor.SolutionIO.DatasetNotebookIO notebookIO)
		{
			try
			{
				if (pipeline != null && notebookIO != null)
				{
					var enrichment = pipeline.Enrichment;
					if (enrichment != null)
					{
						if (enrichment.NotebookList != null && enrichment.NotebookList.Any())
						{
							foreach (var notebook in enrichment.NotebookList)
								notebookIO.DeleteNotebook(notebook);
						}
						Database.Enrichments.Remove(enrichment.EnrichmentId);
					}

					Database.DatasetPipelineQueue.Remove(pipeline.DatasetPipelineId);

					if (pipeline.Selector != null)
					{
						Database.DatasetSelectors.Remove(pipeline.Selector.DatasetSelectorId);
					}

					Database.DatasetPipelines.Remove(pipeline.DatasetPipelineId);
				}

			}
			catch (Exception e)
			{
				Log.Error(e, e.Message);
			}
		}




		public IEnumerable<DatasetPipeline> AddToQueueForRelatedPipelines(Guid originalDatasetId, Guid? userId)
		{
			// An error while loading yields an empty sequence, so nothing is queued. The sequence
			// is a materialised list, so returning it after the loop does not load the pipelines
			// again.
			var pipelines = GetDatasetPipelinesForOriginalDataset(originalDatasetId);
			foreach ( var pipeline in pipelines )
				Database.DatasetPipelineQueue.AddPipelineToQueue(pipeline.DatasetPipelineId, userId, valdetor.DatabaseRepository.Implementation.Repositories.DatasetPipelineQueueRepository.PipelineMachineName);
			return pipelines;
		}

		/// <summary>
		/// Ensures a pipeline exists for the dataset.
		/// If pipeline doesn't exist, creates the pipeline structure.
		/// Then runs the pipeline inline.
		/// Returns the pipeline and success status.
		/// </summary>
		/// <param name="datasetId">The dataset to process</param>
		/// <param name="userId">The user performing the action</param>
		/// <returns>Tuple of (pipeline, succeeded)</returns>
		public async Task<(valdetor.Studio.DatasetPipelines.DatasetPipeline pipeline, bool succeeded)> AddToQueueAndWait(Guid datasetId, Guid userId)
		{
			// A null here also comes from a load error that was only logged. In that case the
			// existing pipeline row is found and no new structure is created.
			var pipeline = GetDatasetPipeline(datasetId);
			if (pipeline is null)
			{
				if (Database.DatasetPipelines.GetPipelineFromDataset(datasetId) != null)
				{
					Log.Error("AddToQueueAndWait - Existing pipeline for dataset {DatasetId} could not be loaded", datasetId);
					return (null, false);
				}
				// No pipeline exists - create the structure first
				var createResult = CreatePipelineStructure(datasetId, userId);
				if (createResult.HasError || !createResult.Success)
				{
					Log.Error("AddToQueueAndWait - Failed to create pipeline: {ErrorMessage}", createResult.ErrorMessage);
					return (null, false);
				}
				pipeline = createResult.Pipeline;
			}

			if (pipeline is null)
				return (null, false);

			// Run the pipeline inline
			var runResult = await RunPipelineInline(pipeline.DatasetPipelineId);
			return (pipeline, runResult.Success);
		}



		public void CloneEnrichment(Guid enrichmentId, Guid projectId, Guid tenantId, Guid userId)
		{
			// The order is fixed: the dataset copy needs the new selector id, and the enrichment
			// copy needs the new dataset id. The cloned pipeline reads from the copied selector
			// and writes into the copied dataset.
			var datasetSelector = Database.DatasetSelectors.CopyEnrichmentDatasetSelector(enrichmentId);
			var tblDataset = Database.Datasets.CopyEnrichmentDataset(datasetSelector.DatasetSelectorId, projectId);
			var tblEnrichment = Database.Enrichments.CopyEnrichment(enrichmentId, tblDataset.DatasetId, tenantId, userId);
			var tblDatasetPipeline = new TblDatasetPipeline
			{
				CreatedBy = userId,
				DatasetPipelineId = Guid.NewGuid(),
				Description = "Default pipeline for dataset: " + tblDataset.DatasetName,
				EnrichmentId = tblEnrichment.EnrichmentId,
				Name = tblDataset.DatasetName + " - Default",
				TargetDatasetId = tblDataset.DatasetId,
				SelectorId = datasetSelector.DatasetSelectorId,
				TenantId = tblEnrichment.TenantId
			};
			Database.DatasetPipelines.Add(tblDatasetPipeline);
			Database.DatasetPipelineQueue.AddPipelineToQueue(tblDatasetPipeline.DatasetPipelineId, userId, valdetor.DatabaseRepository.Implementation.Repositories.DatasetPipelineQueueRepository.PipelineMachineName);
		}

		public void CopyEnrichmentNotebooks(Guid sourceEnrichmentId, ValdetorEnrichment targetEnrichment, Guid userId)
		{
			if (targetEnrichment == null)
				throw new ArgumentNullException(nameof(targetEnrichment));

			var notebooks = Database.EnrichmentNotebooks.CopyEnrichmentNotebooks(
				sourceEnrichmentId,
				targetEnrichment.EnrichmentId,
				userId,
				false
			);

			foreach (var tblNotebook in notebooks)
			{
				var notebook = LoadEnrichmentNotebook(tblNotebook, targetEnrichment);
				targetEnrichment.AddNotebook(notebook);
			}
		}

		/// <summary>
		/// The "Engine Controlled" notebook has EngineGenerated false, so it is included in this
		/// count.
		/// </summary>
		public int GetEnrichmentNotebooksCountForCopy(Guid sourceEnrichmentId)
		{
			var notebooks = Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(sourceEnrichmentId);
			if (notebooks == null)
				return 0;
			// Count only non-engine-generated notebooks (user notebooks)
			return notebooks.Count(n => !n.EngineGenerated);
		}
		/// <summary>
		/// Creates a new "Engine Controlled" notebook for an enrichment with blocks that settings depend on.
		/// This notebook runs at order 50 (before "Before" notebooks) and contains:
		/// - Trim String Attributes block
		/// - Define Expected Order block when the dataset has no expected order column
		/// </summary>
		private void CreateEngineSettingsNotebook(Guid enrichmentId, Guid? userId, TblDataset dataset = null)
		{
			// Create the "Engine Controlled" notebook at order 50 (runs at the very beginning)
			var engineNotebookId = Guid.NewGuid();
			// NotebookType ProcessAttributes is the marker EnsureEngineSettingsNotebookExists
			// looks for. Changing it makes every later load add a second engine notebook.
			var engineNotebook = new TblEnrichmentNotebook
			{
				NotebookOrder = 50,
				EnrichmentNotebookId = engineNotebookId,
				EnrichmentId = enrichmentId,
				Name = "Engine Controlled",
				NotebookType = (int)EnrichmentNotebookType.ProcessAttributes,
				EngineGenerated = false, // This is a user-visible notebook, not auto-generated
				CreatedBy = userId,
				DateCreated = DateTime.UtcNow
			};
			Database.EnrichmentNotebooks.Add(engineNotebook);

			// Trim gets order 10000. Define Expected Order, when added, gets 20000, so it runs
			// after Trim.
			decimal blockOrder = 10000;

			// Block 1: Trim String Attributes
			var trimOperator = new valdetor.Engine.Enrichment.TrimStringAttributes();
			var trimBlock = new TblEnrichmentBlock
			{
				EnrichmentBlockId = Guid.NewGuid(),
				EnrichmentNotebookId = engineNotebookId,
				BlockOrder = blockOrder,
				OperatorName = trimOperator.OperatorName,
				Title = "Trim All String Attributes",
				Description = "Automatically trims whitespace from all string columns",
				OperatorType = (int)EnrichmentOperatorType.Filter,
				OperatorSettings = trimOperator.SaveSettingsToString(),
				CreatedBy = userId,
				DateCreated = DateTime.UtcNow,
				IsDisabled = false
			};
			Database.EnrichmentBlocks.Add(trimBlock);
			blockOrder += 10000;

			// Block 2: Define Expected Order (optional - only if dataset doesn't have expected order)
			if (dataset != null && string.IsNullOrEmpty(dataset.ExpectedOrderColumnName))
			{
				var expectedOrderOperator = new valdetor.Engine.Enrichment.OperatorDefineExpectedOrder
				{
					ExpectedActivityOrder = Array.Empty<string>()
				};
				var expectedOrderBlock = new TblEnrichmentBlock
				{
					EnrichmentBlockId = Guid.NewGuid(),
					EnrichmentNotebookId = engineNotebookId,
					BlockOrder = blockOrder,
					OperatorName = expectedOrderOperator.OperatorName,
					Title = "Define Expected Order",
					Description = "Defines the expected order of activities in the process",
					OperatorType = (int)EnrichmentOperatorType.Filter,
					OperatorSettings = expectedOrderOperator.SaveSettingsToString(),
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow,
					IsDisabled = false
				};
				Database.EnrichmentBlocks.Add(expectedOrderBlock);
			}
		}

		/// <summary>
		/// Ensures the "Engine Controlled" notebook exists for an enrichment.
		/// If not found, creates it with the default blocks.
		/// </summary>
		private void EnsureEngineSettingsNotebookExists(Guid enrichmentId, Guid? userId)
		{
			var notebooks = Database.EnrichmentNotebooks.GetAllEnrichmentNotebooksInOrder(enrichmentId);
			// The notebook is detected by type, not by name, so renaming it does not cause a
			// duplicate.
			bool hasEngineSettingsNotebook = notebooks.Any(n => n.NotebookType == (int)EnrichmentNotebookType.ProcessAttributes);

			if (!hasEngineSettingsNotebook)
			{
				// Get minimum notebook order to place ours at the very beginning
				decimal minOrder = notebooks.Any() ? notebooks.Min(n => n.NotebookOrder) : 150;
				// Places the notebook before all others. With no notebooks, the min is 150 and the
				// order is 50. With a lowest order of 100, it is 50. With a lowest order of 30, it
				// is -20.
				decimal engineSettingsOrder = Math.Min(50, minOrder - 50); // Ensure it's before everything

				Guid engineNotebookId = Guid.NewGuid();
				var engineNotebook = new TblEnrichmentNotebook
				{
					NotebookOrder = engineSettingsOrder,
					EnrichmentNotebookId = engineNotebookId,
					EnrichmentId = enrichmentId,
					Name = "Engine Controlled",
					NotebookType = (int)EnrichmentNotebookType.ProcessAttributes,
					EngineGenerated = false, // This is a user-visible notebook
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow
				};
				Database.EnrichmentNotebooks.Add(engineNotebook);

				// Create the Trim String Attributes block
				var trimOperator = new valdetor.Engine.Enrichment.TrimStringAttributes();
				// Unlike CreateEngineSettingsNotebook, this path never adds the Define Expected
				// Order block.
				var trimBlock = new TblEnrichmentBlock
				{
					EnrichmentBlockId = Guid.NewGuid(),
					EnrichmentNotebookId = engineNotebookId,
					BlockOrder = 10000,
					OperatorName = trimOperator.OperatorName,
					Title = "Trim All String Attributes",
					Description = "Automatically trims whitespace from all string columns",
					OperatorType = (int)EnrichmentOperatorType.Filter,
					OperatorSettings = trimOperator.SaveSettingsToString(),
					CreatedBy = userId,
					DateCreated = DateTime.UtcNow,
					IsDisabled = false
				};
				Database.EnrichmentBlocks.Add(trimBlock);
			}
		}

	}
}
