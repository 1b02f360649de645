using valdetor.Engine.Algorithm;
using valdetor.Engine.Model.Follows;
using valdetor.Engine.Model.Super;
using valdetor.Engine.SuperMath;
using System;
using System.Collections.Generic;
using System.Linq;

namespace valdetor.Engine.ProcessMap
{
	/// <summary>
	/// Builds the process map of a case view: which activities and paths are shown (by the activity
	/// and path sliders, or by a choice of variants), their counts and durations, and where each node
	/// goes (<see cref="ProcessMapLayout.ArrangeNodes"/>). The result is <see cref="FinalLayout"/>.
	/// </summary>
	public class ProcessMapLayoutWorker
	{
		/// <summary>
		/// The default activity slider shows at most this many activities.
		/// </summary>
		private const int DefaultActivityCount = 20;

		private readonly SuperCaseView caseView;
		private Dictionary<string, (int Cases, int Events)> activityCounts;

		public ProcessMapLayoutWorker(SuperCaseView caseView)
		{
			this.caseView = caseView ?? throw new ArgumentNullException(nameof(caseView));
		}

		public ProcessMapLayoutMode LayoutMode { get; private set; } = ProcessMapLayoutMode.Frequency;

		public EnumAggregateFunction NodeAggregateFunction { get; private set; } = EnumAggregateFunction.CaseCount;

		public EnumAggregateFunction EdgeAggregateFunction { get; private set; } = EnumAggregateFunction.CaseCount;

		/// <summary>
		/// The last map calculated; null until a layout is calculated.
		/// </summary>
		public ProcessMapLayout FinalLayout { get; private set; }

		/// <summary>
		/// How the variants are ordered before the layout: the cases of the first variant are laid out
		/// first, so its activities and paths come first. Null keeps the view's own case order.
		/// </summary>
		public VariantSortMethodEnum? VariantSort { get; set; }

		/// <summary>
		/// Counts the cases and events of every activity of the view, which the sliders are measured
		/// against.
		/// </summary>
		public void Initialize()
		{
			activityCounts = CountActivities(caseView);
		}

		/// <summary>
		/// The aggregate functions a mode can show: the duration statistics for Duration, the case
		/// count otherwise.
		/// </summary>
		public static EnumAggregateFunction[] GetValidAggregateFunctions(ProcessMapLayoutMode mode)
		{
			if (mode == ProcessMapLayoutMode.Duration)
			{
				return new[] { EnumAggregateFunction.Median, EnumAggregateFunction.Mean, EnumAggregateFunction.Min, EnumAggregateFunction.Max, EnumAggregateFunction.Sum };
			}
			return new[] { EnumAggregateFunction.CaseCount };
		}

		/// <summary>
		/// Slider values that show every path between the most frequent activities: at most
		/// <see cref="DefaultActivityCount"/> activities (the activity slider is the share of the most
		/// frequent activity's cases an activity needs), and all their paths (path slider 0).
		/// </summary>
		public static (float Activity, float Edge) GetDefaultSliderValues(SuperCaseView caseView)
		{
			if (caseView == null || caseView.Rows.Count == 0)
				return (0f, 0f);

			var caseCounts = CountActivities(caseView).Values.Select(v => v.Cases).OrderByDescending(c => c).ToArray();
			if (caseCounts.Length <= DefaultActivityCount)
				return (0f, 0f);

			return ((float)caseCounts[DefaultActivityCount - 1] / caseCounts[0], 0f);
		}

		/// <summary>
		/// Shows the activities found in at least <paramref name="activitySlider"/> times the cases of
		/// the most frequent one, and between them the paths taken by at least
		/// <paramref name="edgeSlider"/> times the cases of the most taken path; every shown activity
		/// keeps its most taken way in and out, so none hangs loose. Events of hidden activities are
		/// skipped, so a path runs between the shown activities around them.
		/// </summary>
		public void CalculateLayoutUsingSliders(float activitySlider, float edgeSlider)
		{
			if (activityCounts == null)
				Initialize();

			var maxCases = activityCounts.Count == 0 ? 0 : activityCounts.Values.Max(v => v.Cases);
			var shown = activityCounts
				.Where(a => a.Value.Cases > 0 && a.Value.Cases >= activitySlider * maxCases)
				.Select(a => a.Key)
				.ToHashSet();

			FinalLayout = Build(caseView, shown, edgeSlider);
		}

		/// <summary>
		/// Shows only the cases of the given variants, with all their activities and paths. With no
		/// variant given, or none found, the map is empty.
		/// </summary>
		public void CalculateLayoutUsingVariants(string[] variants)
		{
			var chosen = new HashSet<string>(variants ?? Array.Empty<string>());
			var rows = caseView.Rows.Where(row => chosen.Contains(row.Variant)).ToArray();
			if (rows.Length == 0)
			{
				FinalLayout = new ProcessMapLayout { CaseView = new SuperCaseView(caseView.CaseTable, rows) };
				return;
			}

			var view = new SuperCaseView(caseView.CaseTable, rows);
			FinalLayout = Build(view, CountActivities(view).Keys.ToHashSet(), 0f);
		}

		/// <summary>
		/// Edges and nodes show case counts.
		/// </summary>
		public void SetCaseCountLayoutMode()
		{
			LayoutMode = ProcessMapLayoutMode.CaseCount;
			NodeAggregateFunction = EnumAggregateFunction.CaseCount;
			EdgeAggregateFunction = EnumAggregateFunction.CaseCount;
		}

		/// <summary>
		/// Edges show the given statistic of the time between their activities.
		/// </summary>
		public void SetDurationLayoutMode(EnumAggregateFunction aggregateFunction)
		{
			LayoutMode = ProcessMapLayoutMode.Duration;
			NodeAggregateFunction = aggregateFunction;
			EdgeAggregateFunction = aggregateFunction;
			foreach (var edge in FinalLayout?.Edges ?? Array.Empty<ProcessMapEdge>())
			{
				edge.SetDurationAggregateFunction(aggregateFunction);
			}
			foreach (var node in FinalLayout?.Nodes ?? Array.Empty<ProcessMapNode>())
			{
				node.SetDurationAggregateFunctions(aggregateFunction, aggregateFunction);
			}
		}

		private static Dictionary<string, (int Cases, int Events)> CountActivities(SuperCaseView view)
		{
			var counts = new Dictionary<string, (int Cases, int Events)>();
			foreach (var row in view.Rows)
			{
				foreach (var group in row.Events.GroupBy(e => e.Activity))
				{
					var (cases, events) = counts.GetValueOrDefault(group.Key);
					counts[group.Key] = (cases + 1, events + group.Count());
				}
			}
			return counts;
		}

		private IEnumerable<SuperCaseRow> OrderedRows(SuperCaseView view)
		{
			if (VariantSort == null)
				return view.Rows;
			var groups = VariantSort == VariantSortMethodEnum.Cluster
				? ClusterVariants(view.GetVariantGroups(false))
				: new SuperVariantSort().SortVariantsNew(view, VariantSort.Value);
			return groups.SelectMany(g => g.CaseRows);
		}

		/// <summary>
		/// Starts from the variant with the most cases, then takes each time the remaining variant whose
		/// directly-follows pairs overlap most (Jaccard) with the one taken last, so similar variants
		/// stand together; ties go to the variant with more cases.
		/// </summary>
		private static SuperVariantGroup[] ClusterVariants(SuperVariantGroup[] groups)
		{
			var pairs = groups.ToDictionary(g => g, g =>
			{
				var activities = g.SampleCase.Events.Select(e => e.Activity).ToArray();
				return activities.Zip(activities.Skip(1), (a, b) => (a, b)).ToHashSet();
			});
			var remaining = groups.OrderByDescending(g => g.CaseCount).ToList();
			var ordered = new List<SuperVariantGroup>();
			while (remaining.Count > 0)
			{
				var next = remaining[0];
				if (ordered.Count > 0)
				{
					var last = pairs[ordered[^1]];
					next = remaining.OrderByDescending(g => Jaccard(last, pairs[g])).First();
				}
				ordered.Add(next);
				remaining.Remove(next);
			}
			return ordered.ToArray();
		}

		private static double Jaccard(HashSet<(string, string)> a, HashSet<(string, string)> b)
		{
			int union = a.Union(b).Count();
			return union == 0 ? 1.0 : (double)a.Intersect(b).Count() / union;
		}

		private ProcessMapLayout Build(SuperCaseView view, HashSet<string> shown, float edgeSlider)
		{
			var start = new ProcessMapNode(SuperFollowsMatrix.StartText, NodeTypeEnum.Start) { DisplayName = "Start" };
			var end = new ProcessMapNode(SuperFollowsMatrix.EndText, NodeTypeEnum.End) { DisplayName = "End" };
			var nodes = new Dictionary<string, ProcessMapNode> { [start.Name] = start, [end.Name] = end };
			var pairs = new Dictionary<(string, string), SuperFollowPair>();
			var selfLoopCases = new Dictionary<string, HashSet<SuperCaseRow>>();

			SuperFollowPair Pair(string from, string to)
			{
				if (!pairs.TryGetValue((from, to), out var pair))
					pairs[(from, to)] = pair = new SuperFollowPair(from, to);
				return pair;
			}

			int caseTotal = view.Rows.Count;
			foreach (var row in OrderedRows(view))
			{
				var events = row.Events.Where(e => shown.Contains(e.Activity)).ToArray();
				if (events.Length == 0)
					continue;

				start.CaseCount++;
				end.CaseCount++;
				Pair(start.Name, events[0].Activity).AddEventPair(TimeSpan.Zero, null, events[0]);
				for (int i = 0; i + 1 < events.Length; i++)
				{
					var (first, second) = (events[i], events[i + 1]);
					Pair(first.Activity, second.Activity).AddEventPair(second.Time - first.Time, first, second);
					if (first.Activity == second.Activity)
					{
						if (!selfLoopCases.TryGetValue(first.Activity, out var loopCases))
							selfLoopCases[first.Activity] = loopCases = new HashSet<SuperCaseRow>();
						loopCases.Add(row);
					}
				}
				Pair(events[^1].Activity, end.Name).AddEventPair(TimeSpan.Zero, events[^1], null);

				foreach (var group in events.GroupBy(e => e.Activity))
				{
					if (!nodes.TryGetValue(group.Key, out var node))
						nodes[group.Key] = node = new ProcessMapNode(group.Key, NodeTypeEnum.Activity);
					node.CaseCount++;
					node.EventCount += group.Count();
					node.Events.AddRange(group);
				}
			}

			if (nodes.Count == 2)
				return new ProcessMapLayout { CaseView = view };

			foreach (var node in nodes.Values)
			{
				node.CasePercent = caseTotal == 0 ? 0 : (double)node.CaseCount / caseTotal;
				node.SelfLoopFollowCaseCount = selfLoopCases.GetValueOrDefault(node.Name)?.Count ?? 0;
				node.SelfLoopPair = pairs.GetValueOrDefault((node.Name, node.Name));
				if (LayoutMode == ProcessMapLayoutMode.Duration)
					node.SetDurationAggregateFunctions(NodeAggregateFunction, EdgeAggregateFunction);
			}

			// Paths below the slider are dropped, but every node keeps its most taken way in and out.
			var paths = pairs.Values.Where(p => p.Activity1 != p.Activity2).ToList();
			var caseCounts = paths.ToDictionary(p => p, p => p.CaseCount);
			var maxPath = caseCounts.Values.DefaultIfEmpty(0).Max();
			var kept = paths.Where(p => caseCounts[p] >= edgeSlider * maxPath).ToHashSet();
			foreach (var node in nodes.Values)
			{
				if (node.NodeType != NodeTypeEnum.Start && !kept.Any(p => p.Activity2 == node.Name))
				{
					var best = paths.Where(p => p.Activity2 == node.Name).OrderByDescending(p => caseCounts[p]).FirstOrDefault();
					if (best != null)
						kept.Add(best);
				}
				if (node.NodeType != NodeTypeEnum.End && !kept.Any(p => p.Activity1 == node.Name))
				{
					var best = paths.Where(p => p.Activity1 == node.Name).OrderByDescending(p => caseCounts[p]).FirstOrDefault();
					if (best != null)
						kept.Add(best);
				}
			}

			var orderedPaths = kept.OrderByDescending(p => caseCounts[p]).ThenBy(p => p.Key, StringComparer.Ordinal).ToList();
			var nodeList = nodes.Values.ToList();
			ProcessMapLayout.ArrangeNodes(nodeList, orderedPaths.Select(p => (nodes[p.Activity1], nodes[p.Activity2])));

			int sequence = 0;
			foreach (var node in nodeList.OrderBy(n => n.Rank).ThenBy(n => n.Order))
				node.Sequence = sequence++;

			// A path down more than one rank runs through a hidden virtual node in every rank between,
			// one segment a step, so no segment skips a row.
			var nextOrder = nodeList.GroupBy(n => n.Rank).ToDictionary(g => g.Key, g => g.Max(n => n.Order) + 1);
			var edges = new List<ProcessMapEdge>();
			int edgeId = 0;
			foreach (var path in orderedPaths)
			{
				edgeId++;
				var source = nodes[path.Activity1];
				var target = nodes[path.Activity2];
				var from = source;
				int segment = 0;
				for (int rank = source.Rank + 1; rank < target.Rank; rank++)
				{
					int order = nextOrder.GetValueOrDefault(rank);
					nextOrder[rank] = order + 1;
					var virtualNode = new ProcessMapNode($"~virtual~{edgeId}_{segment}", NodeTypeEnum.VirtualNode)
					{
						Hidden = true,
						Rank = rank,
						Order = order,
						X = order,
						Y = rank
					};
					nodeList.Add(virtualNode);
					edges.Add(new ProcessMapEdge(from, virtualNode, edgeId, segment++, path));
					from = virtualNode;
				}
				edges.Add(new ProcessMapEdge(from, target, edgeId, segment, path));
			}

			if (LayoutMode == ProcessMapLayoutMode.Duration)
			{
				foreach (var edge in edges)
					edge.SetDurationAggregateFunction(EdgeAggregateFunction);
			}

			return new ProcessMapLayout
			{
				Nodes = nodeList.ToArray(),
				Edges = edges.ToArray(),
				CaseView = view
			};
		}
	}
}
