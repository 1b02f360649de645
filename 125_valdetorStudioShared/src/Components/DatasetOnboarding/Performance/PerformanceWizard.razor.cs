/*
 * Drives a dialog that builds or edits the dataset's "Performance" notebook, in which each block
 * either categorises the case duration or measures the time between two activities and categorises
 * it as fast, normal or slow. On first render it loads the dataset and its log, then fills the
 * notebook in one of two ways: it proposes blocks from the log when no notebook exists, or it
 * reads the existing blocks back. Selecting a block draws its duration histogram and loads its
 * three thresholds for editing, and edits are written straight into the block's operator. On
 * submit it renumbers the notebook order if needed and saves the notebook. In edit mode it
 * compares the blocks against a snapshot taken at load time to report whether anything changed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using valdetor.Api.Dto;
using valdetor.BlockViews;
using valdetor.DatabaseRepository.Models;
using valdetor.Engine.EnrichmentAPI;
using valdetor.Engine.Model.Super;
using valdetor.Shared;
using valdetor.Studio.DashboardComponents.ValdetorHistogram;
using valdetor.Studio.Shared.Services;
using valdetor.SuperCharts;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using valdetor.Engine.Enrichment;
using valdetor.Engine.Helpers;
using valdetor.Studio.TenantCache;

namespace valdetor.Studio.Shared.Components.DatasetOnboarding.Performance
{
	public partial class PerformanceWizard : ComponentBase
	{
		[CascadingParameter]
		public required ValdetorApplicationState ApplicationState { get; set; }
		[Parameter]
		public required ValdetorEnrichment Enrichment { get; set; }
		[Parameter]
		public required EventCallback<bool> OnClose { get; set; }
		[Parameter]
		public required EventCallback<bool> OnCreate { get; set; }
		[Inject]
		public required DatasetService DatasetService { get; set; }
		[Inject]
		public required valdetor.Shared.Services.MessageService MessageService { get; set; }
		[Inject]
		public required IStringLocalizer<Resources.SharedResources> L { get; set; }
		/// <summary>
		/// Dataset behind the enrichment, resolved on first render; GenerateLog dereferences it, so
		/// it must be set first.
		/// </summary>
		public TblDataset? Dataset { get; private set; }
		/// <summary>
		/// Blocks listed in the wizard, each paired with a case count shown beside it; only
		/// duration and case-duration blocks go here, never the pair categorisation blocks.
		/// </summary>
		public List<(EnrichmentBlock block, int count)>? PerformanceItem { get; private set; }
		public SuperLog? Log { get; private set; }

		/// <summary>
		/// Histogram rows with FromValue, ToValue, Label and Count columns, rebuilt by
		/// CreateHistogram for each selected block.
		/// </summary>
		public DataTable? HistogramData { get; private set; }
		public string? HistogramTitle { get; private set; }
		public string? HistogramCategoryLabel { get; private set; }
		public ValdetorHistogramComponentOptions? HistogramOptions { get; private set; }
		/// <summary>
		/// True when an existing "Performance" notebook was found; then Submit only saves it and
		/// reports whether the thresholds differ from the load-time snapshot.
		/// </summary>
		public bool EditMode { get; private set; } = false;
		public ValdetorEnrichmentNotebook? Notebook { get; private set; }
		/// <summary>
		/// Set true while a histogram is being recalculated and false once new data is ready, with
		/// a render in between each change.
		/// </summary>
		public bool ResetHistogram { get; private set; }
		public EnrichmentBlock? SelectedPair { get; private set; }
		public List<(string, double)>? HistogramStats { get; set; }
		/// <summary>
		/// Snapshot of every block's thresholds taken at load, sorted by FirstActivity;
		/// CheckIfHasChanges rebuilds the same list and compares against it.
		/// </summary>
		public List<PerformanceWizardItem> ItemCache { get; private set; } = new List<PerformanceWizardItem>();

		public bool NewActivityPairDialogVisible { get; private set; }
		public List<string>? Activities { get; private set; }
		public List<(string firstActivity, string secondActivity)>? CurrentPairs { get; private set; }
		public EnrichmentBlock? SelectedDurationBlock { get; private set; }
		/// <summary>
		/// The three TimeSpans hold the selected block's thresholds; the doubles below show the
		/// same values in the unit given by CurrentDurationType.
		/// </summary>
		public TimeSpan FastTimeSpan{ get; set; }
		public TimeSpan NormalTimeSpan { get; set; }
		public TimeSpan SlowTimeSpan { get; set; }
		public double FastDuration { get; set; }
		public double NormalDuration { get; set; }
		public double SlowDuration { get; set; }
		/// <summary>
		/// Column holding each case's total duration; a categorisation block on this column is the
		/// case-duration entry rather than an activity pair.
		/// </summary>
		private const string CASE_DURATION_COLUMN_NAME = "~calc~CaseDuration";
		public List<EDurationSpan>? ValidDurationTypes { get; private set; }
		public EDurationSpan CurrentDurationType { get; set; }
		public valdetor.Engine.SuperMath.TimeSpanDurationTypeEnum? HistogramTimespanDurationType { get; private set; }
		/// <summary>
		/// Offers every EDurationSpan value as a unit choice for the thresholds.
		/// </summary>
		protected override void OnInitialized()
		{
			ValidDurationTypes = System.Enum.GetValues<EDurationSpan>().ToList();
		}
		/// <summary>
		/// Loading runs after the first render, so the dialog appears at once and fills in when the
		/// log is ready. The order matters: Log must be set before the notebook is built, and
		/// PerformanceItem and ItemCache must be fresh lists because the builders append to them.
		/// </summary>
		protected override async Task OnAfterRenderAsync( bool firstRender )
		{
			if( firstRender )
			{
				if( Enrichment != null )
				{
					Dataset = DatasetService?.GetDatasetFromEnrichment( Enrichment.EnrichmentId );

					if( Dataset != null )
					{
						Log = await GenerateLog();

						if( Log != null )
						{
							PerformanceItem = new List<(EnrichmentBlock block, int count)>();
							ItemCache = new List<PerformanceWizardItem>();

							CreatePerformaceEnrichmentNotebook( Log );

							if( PerformanceItem != null &&
								PerformanceItem.Any() )
							{
								// Preselects the first block so a histogram and thresholds show
								// without a click.
								await HandlePairSelection( PerformanceItem.First().block );
							}

							// Sorted so it lines up with the list CheckIfHasChanges sorts the same
							// way.
							ItemCache = ItemCache.OrderBy( x => x.FirstActivity ).ToList();
						}
					}
				}

				// The short delay yields to the renderer before the state change is pushed; the
				// same pattern follows each handler below.
				await Task.Delay(1);
				await InvokeAsync( StateHasChanged );
			}
		}

		/// <summary>
		/// Histogram for a timespan column of the case table, used for categorisation blocks
		/// including case duration.
		/// </summary>
		private async Task CreateHistogramFromTimespanAttribute( string attributeName, SuperCaseView caseView )
		{
			// Clearing the histogram first gives the component a render with the old chart gone.
			ResetHistogram = true;
			await Task.Delay(1);
			await InvokeAsync( StateHasChanged );

			var column = caseView.CaseTable.GetColumn( attributeName );
			var calculator = new valdetor.Engine.FilterAndCalculator.Calculators.Statistics.CalculatorHistogram()
			{
				CalculationMode = valdetor.Engine.SuperMath.CalculationModeEnum.TimespanOnly,
				ColumnName = column.ColumnName
			};

			// The calculator also reports the time unit it chose, which is kept for the chart's
			// axis.
			var output = calculator.Calculate( caseView );
			this.HistogramTimespanDurationType = calculator.TimespanDurationType;

			await CreateHistogram( output.Histogram, caseView );
		}

		/// <summary>
		/// Histogram of the time between two activities per case, split into 64 bins.
		/// </summary>
		private async Task CreateHistogramFromActivityPairs( string firstActivityName, string secondActivityName, SuperCaseView caseView )
		{
			ResetHistogram = true;
			await Task.Delay(1);
			await InvokeAsync( StateHasChanged );

			var activityToActiviyCalculator = new valdetor.Engine.FilterAndCalculator.Helpers.ActivityToToActivityDurationHistogram(){
				ActivityName1 = firstActivityName,
				ActivityName2 = secondActivityName,
				NumberOfBins = 64
			};

			(valdetor.Engine.SuperMath.HistogramBins histogramBins, valdetor.Engine.SuperMath.HistogramTuple[] result) = activityToActiviyCalculator.Calculate( caseView );
			this.HistogramTimespanDurationType = activityToActiviyCalculator.TimespanDurationType;

			await CreateHistogram( histogramBins, caseView );
		}

		/// <summary>
		/// Turns the bins into chart rows: one row for values below MinValue, one per bin, and one
		/// for values above the last bin's upper edge. Each bin's lower edge is the previous bin's
		/// upper edge, so the bins chain without gaps. With null bins the table keeps its columns
		/// but has no rows, and the stats list is empty.
		/// </summary>
		private async Task CreateHistogram( valdetor.Engine.SuperMath.HistogramBins histogramBins, SuperCaseView caseView )
		{
			this.HistogramData = new DataTable();
			this.HistogramData.Columns.Add("FromValue", typeof( double ) );
			this.HistogramData.Columns.Add("ToValue", typeof( double ));
			this.HistogramData.Columns.Add("Label", typeof( string ));
			this.HistogramData.Columns.Add("Count", typeof( double ));

			if( histogramBins != null )
			{
				// Output the bins
				Console.WriteLine($"Bin width:, {histogramBins.BinWidth:0.0} days, ");

				// Output the TooLowCount bin.
				var currentValue = histogramBins.MinValue;
				Console.WriteLine($"< {currentValue:0.0} days, {histogramBins.TooLowCount}, ");
				// The below-range row uses MinValue for both edges, so it has zero width on the
				// axis; the above-range row does the same with the top edge.
				this.HistogramData.Rows.Add(Math.Round( currentValue, 1), Math.Round( currentValue, 1), $"< {currentValue:0.0}", histogramBins.TooLowCount);

				for( int i = 0; i < histogramBins.Bins.Length; i++ )
				{
					double histCount = histogramBins.Bins[ i ];
					double nextValue = histogramBins.CalculateBinUpperValue( i );
					Console.WriteLine($"{currentValue:0.0} to {nextValue:0.0} days, {histCount}, ");
					this.HistogramData.Rows.Add(Math.Round( currentValue, 1), Math.Round( nextValue, 1), $"{currentValue:0.0} to {nextValue:0.0}", histCount);

					currentValue = nextValue;
				}

				// Upper edge of the last bin, used as the threshold for the above-range count.
				var maxValue = histogramBins.CalculateBinUpperValue( histogramBins.Bins.Length - 1 );
				Console.WriteLine($"> {maxValue:0.0} days, {histogramBins.TooHighCount}, ");
				this.HistogramData.Rows.Add(Math.Round( maxValue, 1), Math.Round( maxValue, 1), $"> {maxValue:0.0}", histogramBins.TooHighCount);
			}

			// Mean, standard deviation, median and maximum of the bins, rounded to two decimals
			// for display.
			this.HistogramStats = histogramBins == null ? new List<(string, double)>() : new List<(string, double)>()
			{
				("Mean", Math.Round( histogramBins.Mean, 2 )),
				("Stdev", Math.Round( histogramBins.Stdev, 2 )),
				("Median", Math.Round( histogramBins.Median, 2 )),
				("Maximum", Math.Round( histogramBins.MaxValue, 2 ))
			};

			// A fresh Guid gives the chart a new element id on every rebuild.
			this.HistogramOptions = new ValdetorHistogramComponentOptions()
			{
				Id = $"CalculatorHistogram_{Guid.NewGuid()}",
				Height = "100%",
				YName = "Count",
				XAxisTitleSize = "2em"
			};

			this.ResetHistogram = false;

			await Task.Delay(1);
			await InvokeAsync( StateHasChanged );
		}

		/// <summary>
		/// Loads the dataset's log through the tenant cache, keyed by dataset id; Dataset must be
		/// non-null.
		/// </summary>
		private async Task<SuperLog?> GenerateLog()
		{
			return await ValdetorCache.GetOrLoadLogAsync( this.Dataset!.DatasetId );
		}

		/// <summary>
		/// Fills Notebook, PerformanceItem and ItemCache from the log or from the saved notebook.
		/// </summary>
		private void CreatePerformaceEnrichmentNotebook(SuperLog log)
		{
			this.Notebook = this.Enrichment.FindNotebook( "Performance" );

			this.EditMode = true;

			// Without a saved notebook a new one is made with a case-duration block plus a
			// duration and categorisation block for each main activity pair found in the log.
			if (this.Notebook == null)
			{
				this.EditMode = false;
				this.Notebook = new ValdetorEnrichmentNotebook()
				{
					EnrichmentNotebookId = Guid.NewGuid(),
					Name = "Performance",
					Enrichment = Enrichment,
					EngineGenerated = false,
					NotebookType = (int?)NotebookTypeEnum.Performance,
					DateCreated = DateTime.Now
				};

				AddCaseDurationPerformance( this.Notebook );

				// Each result row gives Activity1, Activity2 and a Count; rows missing either
				// activity name are skipped.
				var calc = new valdetor.Engine.FilterAndCalculator.Calculator.Performance.CalculatorMainDurationPairs();
				var result = calc.Calculate( log.CaseView );
				foreach( DataRow row in result.GetFirstTable().Rows )
				{
					var firstActivityName = row["Activity1"] as string;
					var secondActivityName = row["Activity2"] as string;
					// A Count value that is not a boxed int reads as null, and AddPerformancePair
					// then records 0.
					var count = row["Count"] as int?;

					if( ( firstActivityName != null ) &&
						( secondActivityName != null ) )
					{
						AddPerformancePair( this.Notebook, firstActivityName, secondActivityName, count );
						var item = new PerformanceWizardItem()
						{
							FirstActivity = firstActivityName,
							LastActivity = secondActivityName,
						};

						// Finds the duration block just added by its "A -> B" title so the
						// thresholds of its categorisation block can be copied into the snapshot.
						var operator_ = (this.Notebook.Blocks.FirstOrDefault( x => x.Title == firstActivityName + " -> " + secondActivityName))?.Operator as OperatorDurationBetweenActivities;
						var block = GetDurationCategorization( operator_ );

						if (block != null)
						{
							var op = block.Operator as OperatorDurationCategorization;
							item.Slow = op.SlowDuration;
							item.Normal = op.NormalDuration;
							item.Fast = op.FastDuration;
						}

						this.ItemCache.Add( item );
					}
				}
			}
			else
			{
				// For a saved notebook, blocks are read back: case-duration categorisations and
				// activity-pair duration blocks are listed, with counts of 0. Categorisation
				// blocks of pairs are only reached through their duration block.
				if (Notebook.Blocks != null)
				{
					foreach (var block in Notebook.Blocks)
					{
						if (block.Operator is OperatorDurationCategorization)
						{
							var op = block.Operator as OperatorDurationCategorization;
							if (op.AttributeName == CASE_DURATION_COLUMN_NAME)
							{
								this.PerformanceItem!.Add((block, 0));

								var newItem = new PerformanceWizardItem()
								{
									FirstActivity = op.AttributeName,
									Slow = op.SlowDuration,
									Normal = op.NormalDuration,
									Fast = op.FastDuration
								};

								this.ItemCache.Add( newItem );
							}
						}
						else
						{
							var enrichmentOperator = block.Operator as OperatorDurationBetweenActivities;
							if (enrichmentOperator != null)
							{
								this.PerformanceItem!.Add((block, 0));

								var item = new PerformanceWizardItem()
								{
									FirstActivity = enrichmentOperator.FirstActivityName,
									LastActivity = enrichmentOperator.SecondActivityName,
								};

								var newBlock = GetDurationCategorization( enrichmentOperator );

								if (newBlock != null)
								{
									var op = newBlock.Operator as OperatorDurationCategorization;
									item.Slow = op.SlowDuration;
									item.Normal = op.NormalDuration;
									item.Fast = op.FastDuration;
								}

								this.ItemCache.Add(item);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the case-duration categorisation block only when the case table has the calculated
		/// duration column; otherwise the notebook starts with pairs alone.
		/// </summary>
		private void AddCaseDurationPerformance(ValdetorEnrichmentNotebook notebook)
		{
			// Uses this.Log, so the log must be loaded before this runs.
			var hasCaseDuration = this.Log.CaseTable.HasColumn( CASE_DURATION_COLUMN_NAME );

			if ( hasCaseDuration )
			{
				var column = this.Log.CaseTable.GetColumn( CASE_DURATION_COLUMN_NAME );
				var newAttributeName = column.DisplayName + " - Category";

				// Default fast, normal and slow thresholds come from the column's own values.
				var defaults = OperatorDurationCategorization.CalculateDefaultDurations( Log, column.ColumnName );
				var block = CreateDurationCategoryBlock( defaults, column.ColumnName, newAttributeName );

				var countOutput = new valdetor.Engine.FilterAndCalculator.Calculators.SingleValue.CalculatorCaseCount().Calculate( this.Log.CaseView );
				var count = 0;
				// The case count is read by formatting the single value and parsing it, and stays
				// 0 if that text is not an integer.
				if (int.TryParse($"{countOutput.SingleValue}", out var value))
				{
					count = value;
				}

				PerformanceItem!.Add( (block, count) );

				notebook.AddLast( block );

				var operator_ = block.Operator as OperatorDurationCategorization;
				if (operator_ != null)
				{
					var newItem = new PerformanceWizardItem()
					{
						FirstActivity = operator_.AttributeName,
						Slow = operator_.SlowDuration,
						Normal = operator_.NormalDuration,
						Fast = operator_.FastDuration
					};

					this.ItemCache.Add( newItem );
				}
			}
		}
		/// <summary>
		/// Appends two blocks in order: one that measures the time from the first activity to the
		/// second as a new attribute named "A -&gt; B", and one that categorises that attribute as
		/// "A -&gt; B - Category". Only the first block is listed in PerformanceItem.
		/// </summary>
		private void AddPerformancePair( ValdetorEnrichmentNotebook notebook,
										 string activityName1,
										 string activityName2, 
										 int? count )
		{

			// For example "Start" and "End" give the attribute "Start -> End" and the category
			// "Start -> End - Category"; GetDurationCategorization and HandleRemovePair find the
			// blocks again by these strings.
			var durationAttributeName = activityName1 + " -> " + activityName2;
			var newAttributeName = durationAttributeName + " - Category";

			// The span starts at the First occurrence of the first activity and ends at the Last
			// occurrence of the second.
			var operator_ = new OperatorDurationBetweenActivities()
			{
				FirstActivityName = activityName1,
				FirstActivityFirstOrLast = valdetor.Engine.Types.FirstOrLastEnum.First,
				SecondActivityName = activityName2,
				SecondActivityFirstOrLast = valdetor.Engine.Types.FirstOrLastEnum.Last,
				NewAttributeName = durationAttributeName
			};

			var block = new EnrichmentBlock( operator_ );
			block.Title = durationAttributeName;
			block.DateCreated = DateTime.UtcNow;

			notebook.AddLast( block );

			PerformanceItem!.Add( (block, count.GetValueOrDefault() ));
			// Default thresholds are computed from the actual per-case durations between the two
			// activities in the log.
			var defaults = OperatorDurationCategorization.CalculateDefaultDurations( OperatorDurationBetweenActivities.GetDurations( Log.CaseView, activityName1, valdetor.Engine.Types.FirstOrLastEnum.First, activityName2, valdetor.Engine.Types.FirstOrLastEnum.Last ) );
			var block2 = CreateDurationCategoryBlock( defaults, durationAttributeName, newAttributeName );
			notebook.AddLast( block2 );
		}

		/// <summary>
		/// Builds a categorisation block whose defaults tuple is read as fast, normal, slow, titled
		/// with the new attribute name.
		/// </summary>
		private EnrichmentBlock CreateDurationCategoryBlock((TimeSpan, TimeSpan, TimeSpan) defaults, string durationAttributeName, string newAttributeName)
		{
			var (FastDuration, NormalDuration, SlowDuration) = defaults;

			var operator_ = new OperatorDurationCategorization()
			{
				AttributeName = durationAttributeName,
				NewAttributeName = newAttributeName,
				FastDuration = FastDuration,
				NormalDuration = NormalDuration,
				SlowDuration = SlowDuration,
			};

			var block = new EnrichmentBlock( operator_ );
			block.DateCreated = DateTime.UtcNow;
			block.Title = newAttributeName;
			return block;
		}

		/// <summary>
		/// Shows the histogram for the clicked block and loads its categorisation thresholds, in
		/// days, into the editors.
		/// </summary>
		private async Task HandlePairSelection( EnrichmentBlock enrichmentBlock )
		{
			this.SelectedPair = enrichmentBlock;
			
			if(enrichmentBlock.Operator == null )
				return;

			// A categorisation block edits itself; a pair duration block edits the categorisation
			// block found for its "A -> B" attribute.
			if( enrichmentBlock.Operator is OperatorDurationCategorization )
			{
				SelectedDurationBlock = enrichmentBlock;

				
				await CreateHistogramFromTimespanAttribute( ( enrichmentBlock.Operator as OperatorDurationCategorization ).AttributeName, Log?.CaseView );
			}
			else
			{
				var enrichmentOperator = enrichmentBlock.Operator as OperatorDurationBetweenActivities;
				SelectedDurationBlock = GetDurationCategorization( enrichmentOperator );
				await CreateHistogramFromActivityPairs( enrichmentOperator.FirstActivityName, enrichmentOperator.SecondActivityName, Log?.CaseView );
			}

			// With no matching categorisation block the earlier thresholds and unit stay as they
			// were.
			if (SelectedDurationBlock != null)
			{
				var operator_ = SelectedDurationBlock.Operator as OperatorDurationCategorization;
				// The unit resets to days; for example a fast threshold of 12 hours shows as 0.5.
				CurrentDurationType = EDurationSpan.Days;
				FastTimeSpan = operator_.FastDuration;
				FastDuration = Math.Round( operator_.FastDuration.TotalDays, 2);
				NormalTimeSpan = operator_.NormalDuration;
				NormalDuration = Math.Round( operator_.NormalDuration.TotalDays, 2);
				SlowTimeSpan = operator_.SlowDuration;
				SlowDuration = Math.Round( operator_.SlowDuration.TotalDays, 2);
			}
		}

		/// <summary>
		/// Finds the categorisation block whose AttributeName is "First -&gt; Second"; returns null
		/// when there is none.
		/// </summary>
		private EnrichmentBlock? GetDurationCategorization(OperatorDurationBetweenActivities enrichmentOperator)
		{
			var durationAttributeName = enrichmentOperator.FirstActivityName + " -> " + enrichmentOperator.SecondActivityName;

			return Notebook.Blocks.FirstOrDefault(x =>
			{
				if (x.Operator is OperatorDurationCategorization)
				{
					var op = x.Operator as OperatorDurationCategorization;
					return op.AttributeName == durationAttributeName;
				}

				return false;
			});
		}

		/// <summary>
		/// Removes the block and its list entry, then looks up the categorisation block by the "A
		/// -&gt; B - Category" title AddPerformancePair gives it.
		/// </summary>
		private async Task HandleRemovePair( EnrichmentBlock enrichmentBlock )
		{
			if( Notebook != null )
			{
				Notebook.Remove( enrichmentBlock );
				// If the block is not listed, FirstOrDefault yields the default tuple.
				var value = PerformanceItem.FirstOrDefault( x => x.block == enrichmentBlock );
				PerformanceItem.Remove( value );

				var operator_ = enrichmentBlock.Operator as OperatorDurationBetweenActivities;
				// For a block without a pair operator, the null names concatenate as empty
				// strings, giving " ->  - Category".
				var activityName = operator_?.FirstActivityName + " -> " + operator_?.SecondActivityName + " - Category";
				var block = Notebook.FindBlock( activityName );

				if (block != null)
				{
					Notebook.Remove( block );
				}

				await Task.Delay(1);
				await InvokeAsync( StateHasChanged );
			}
		}

		/// <summary>
		/// Opens the add-pair dialog with every activity in the log and the pairs already present.
		/// </summary>
		private async Task OpenNewPairDialog()
		{
			this.NewActivityPairDialogVisible = true;
			this.Activities = this.Log?.CaseView?.GetAllActivities().Select(x => x).ToList();
			this.CurrentPairs = new List<(string, string)>();

			if (this.PerformanceItem != null)
			{
				foreach (var block in this.PerformanceItem)
				{
					if (block.block?.Operator != null)
					{
						var operator_ = block.block.Operator as OperatorDurationBetweenActivities;
						if (operator_ != null)
						{
							CurrentPairs.Add((operator_.FirstActivityName, operator_.SecondActivityName));
						}
					}
				}
			}

			await Task.Delay(1);
			await InvokeAsync( StateHasChanged );
		}

		/// <summary>
		/// The count is the number of cases containing both activities anywhere, in any order.
		/// </summary>
		private async Task HandleAddNewPair((string firstActivity, string secondActivity) pair)
		{
			// A new pair is not added to ItemCache, so in edit mode CheckIfHasChanges reports a
			// change after it.
			var activityCount = Log.CaseView.Rows.Where( c => c.Events.Any( p => p.Activity == pair.firstActivity ) && c.Events.Any( p => p.Activity == pair.secondActivity ) ).Count();
			AddPerformancePair( this.Notebook!, pair.firstActivity, pair.secondActivity, activityCount );
			this.NewActivityPairDialogVisible = false;

			await Task.Delay(1);
			await InvokeAsync( StateHasChanged );
		}
		private async Task HandleOnClose()
		{
			await OnClose.InvokeAsync( true );
		}

		/// <summary>
		/// Saves the notebook and tells the parent whether anything changed; with no notebook it
		/// just closes.
		/// </summary>
		private async Task Submit()
		{
			if( Notebook != null )
			{
				// Order is checked over the notebooks already in the enrichment, before a new
				// notebook is added.
				CheckOrFixEnrichmentOrder(Enrichment);
				if (!EditMode)
				{
					Enrichment?.AddNotebook( Notebook);
				}

				this.ApplicationState.SaveDatasetNotebook( Notebook );

				// New notebooks always report true; edited ones report the snapshot comparison.
				if (EditMode == true)
				{
					var hasChanges = CheckIfHasChanges();
					await OnCreate.InvokeAsync( hasChanges );
				}
				else
				{
					await OnCreate.InvokeAsync( true );
				}
			}
			else
			{
				await OnClose.InvokeAsync( true );
			}		
		}

		/// <summary>
		/// Rebuilds the thresholds list from the current blocks, the same way load does, and
		/// compares it in order against the snapshot.
		/// </summary>
		private bool CheckIfHasChanges()
		{
			var newItems = new List<PerformanceWizardItem>();
			if (Notebook != null)
			{
				if (PerformanceItem != null)
				{
					// Thresholds are read from the operators, which HandleChangeDuration edits in
					// place, so edits show up here.
					foreach (var block in PerformanceItem)
					{
						if (block.block.Operator is OperatorDurationCategorization)
						{
							var op = block.block.Operator as OperatorDurationCategorization;
							if (op.AttributeName == CASE_DURATION_COLUMN_NAME)
							{

								var item = new PerformanceWizardItem()
								{
									FirstActivity = op.AttributeName,
									Slow = op.SlowDuration,
									Normal = op.NormalDuration,
									Fast = op.FastDuration
								};

								newItems.Add( item );
							}
						}
						else
						{
							var enrichmentOperator = block.block.Operator as OperatorDurationBetweenActivities;
							if (enrichmentOperator != null)
							{
								var item = new PerformanceWizardItem()
								{
									FirstActivity = enrichmentOperator.FirstActivityName,
									LastActivity = enrichmentOperator.SecondActivityName,
								};

								var newBlock = GetDurationCategorization( enrichmentOperator );

								if (newBlock != null)
								{
									var op = newBlock.Operator as OperatorDurationCategorization;
									item.Slow = op.SlowDuration;
									item.Normal = op.NormalDuration;
									item.Fast = op.FastDuration;
								}

								newItems.Add(item);
							}
						}
					}
				}
			}


			// OrderBy is stable, so ties on FirstActivity keep block order, as in the snapshot.
			newItems = newItems.OrderBy(x => x.FirstActivity).ToList();

			// Equality is the default comparer of PerformanceWizardItem; a different item count
			// also counts as a change.
			return newItems.SequenceEqual( ItemCache ) == false;
		}
		/// <summary>
		/// When notebook order values collide, every notebook is given a new order value by
		/// position in the list and saved.
		/// </summary>
		private void CheckOrFixEnrichmentOrder( ValdetorEnrichment enrichment )
		{
			try
			{
				if( Enrichment?.NotebookList != null )
				{
					var order = enrichment.NotebookList.Select( x => x.NotebookOrder );
					if( IsEnrichmentOrderNotValid( order ) )
					{
						var items = SuperListOrdering.CreateListItems( order.Count() );
						for( var i = 0; i < items.Count(); i++ )
						{
							var n = Enrichment.NotebookList.ElementAt( i );
							n.NotebookOrder = items.ElementAt( i );
							this.ApplicationState.SaveDatasetNotebook( n );
						}
					}
				}
			}
			catch( Exception e )
			{
				// Any failure while renumbering or saving is shown to the user instead of thrown.
				MessageService?.ShowError( e );
			}
		}

		/// <summary>
		/// True when any order value occurs more than once; for example 1, 2, 2 groups into counts
		/// 1 and 2, so it returns true.
		/// </summary>
		private bool IsEnrichmentOrderNotValid( IEnumerable<decimal> order )
		{
			var groups = order.GroupBy( x => x )?.Select( g => g.Count() ).ToList();
			if( groups != null )
			{
				var elementsThatAreDuplicated = groups.Where( p => p > 1 );
				if( elementsThatAreDuplicated.Any() )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Recomputes the three shown values in the new unit from the stored TimeSpans, rounded to
		/// two decimals; for example a fast threshold of 36 hours shows as 1.5 in days or 36 in
		/// hours.
		/// </summary>
		private void HandleChangeDurationType(EDurationSpan durationType)
		{
			CurrentDurationType = durationType;

			switch (durationType)
			{
				case EDurationSpan.Days:
					{
						FastDuration = Math.Round( FastTimeSpan.TotalDays, 2 );
						NormalDuration = Math.Round( NormalTimeSpan.TotalDays, 2 );
						SlowDuration = Math.Round( SlowTimeSpan.TotalDays, 2 );
						break;
					}
				case EDurationSpan.Hours:
					{
						FastDuration = Math.Round( FastTimeSpan.TotalHours, 2 );
						NormalDuration = Math.Round( NormalTimeSpan.TotalHours, 2 );
						SlowDuration = Math.Round( SlowTimeSpan.TotalHours, 2 );
						break;
					}
				case EDurationSpan.Minutes:
					{
						FastDuration = Math.Round( FastTimeSpan.TotalMinutes, 2 );
						NormalDuration = Math.Round( NormalTimeSpan.TotalMinutes, 2 );
						SlowDuration = Math.Round( SlowTimeSpan.TotalMinutes, 2 );
						break;
					}
				case EDurationSpan.Seconds:
					{
						FastDuration = Math.Round( FastTimeSpan.TotalSeconds, 2 );
						NormalDuration = Math.Round( NormalTimeSpan.TotalSeconds, 2 );
						SlowDuration = Math.Round( SlowTimeSpan.TotalSeconds, 2 );
						break;
					}
			}
		}

		/// <summary>
		/// Converts an edited value from the current unit into a TimeSpan and writes it to the
		/// shown value, the stored TimeSpan and the selected block's operator. For example 2.5 in
		/// hours becomes 2 hours 30 minutes. A durationType other than "fast", "normal" or "slow"
		/// changes nothing.
		/// </summary>
		private void HandleChangeDuration( double value, string durationType)
		{
			if (SelectedDurationBlock == null)
				return;

			var timespan = new TimeSpan();

			// An unknown unit leaves the TimeSpan at zero.
			switch (this.CurrentDurationType)
			{
				case EDurationSpan.Days:
					{
						timespan = TimeSpan.FromDays( value );
						break;
					}
				case EDurationSpan.Hours:
					{
						timespan = TimeSpan.FromHours( value );
						break;
					}
				case EDurationSpan.Minutes:
					{
						timespan = TimeSpan.FromMinutes( value );
						break;
					}
				case EDurationSpan.Seconds:
					{
						timespan = TimeSpan.FromSeconds( value );
						break;
					}
			}

			switch (durationType)
			{
				case "fast":
					{
						switch (this.CurrentDurationType)
						{
							case EDurationSpan.Days:
								{
									this.FastDuration = timespan.TotalDays;
									break;
								}
							case EDurationSpan.Hours:
								{
									this.FastDuration = timespan.TotalHours;
									break;
								}
							case EDurationSpan.Minutes:
								{
									this.FastDuration = timespan.TotalMinutes;
									break;
								}
							case EDurationSpan.Seconds:
								{
									this.FastDuration = timespan.TotalSeconds;
									break;
								}
						}

						// The operator belongs to a notebook block, so this change is what Submit
						// saves.
						var operator_ = SelectedDurationBlock.Operator as OperatorDurationCategorization;
						operator_.FastDuration = timespan;
						this.FastTimeSpan = timespan;

						break;
					}
				case "normal":
					{
						switch (this.CurrentDurationType)
						{
							case EDurationSpan.Days:
								{
									this.NormalDuration = timespan.TotalDays;
									break;
								}
							case EDurationSpan.Hours:
								{
									this.NormalDuration = timespan.TotalHours;
									break;
								}
							case EDurationSpan.Minutes:
								{
									this.NormalDuration = timespan.TotalMinutes;
									break;
								}
							case EDurationSpan.Seconds:
								{
									this.NormalDuration = timespan.TotalSeconds;
									break;
								}
						}

						var operator_ = SelectedDurationBlock.Operator as OperatorDurationCategorization;
						operator_.NormalDuration = timespan;
						this.NormalTimeSpan = timespan;

						break;
					}
				case "slow":
					{

						switch (this.CurrentDurationType)
						{
							case EDurationSpan.Days:
								{
									this.SlowDuration = timespan.TotalDays;
									break;
								}
							case EDurationSpan.Hours:
								{
									this.SlowDuration = timespan.TotalHours;
									break;
								}
							case EDurationSpan.Minutes:
								{
									this.SlowDuration = timespan.TotalMinutes;
									break;
								}
							case EDurationSpan.Seconds:
								{
									this.SlowDuration = timespan.TotalSeconds;
									break;
								}
						}
						var operator_ = SelectedDurationBlock.Operator as OperatorDurationCategorization;
						operator_.SlowDuration = timespan;
						this.SlowTimeSpan = timespan;
						break;
					}
			}

		}
	}
}
