using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using valdetor.Engine.Algorithm.Causality;

namespace valdetor.Engine.FilterAndCalculator.Algorithm.Causality.SubgroupDiscovery;

/// <summary>
/// Layer B — the causal-structure prior of the driver indicator.
/// A Bayesian network is learned over <c>[outcome] + features</c> with the
/// <c>BayesianNetworkAnalysis.CalculateCausality</c> engine. A rule is
/// <em>structurally causal</em> when every literal's column is connected to
/// the outcome in that network.
/// </summary>
public sealed class BayesianStructuralSignal
{
	/// <summary>
	/// Reserved name for the outcome column, so that no feature column can clash with it.
	/// </summary>
	private const string OutcomeInternalColumnName = "__valdetorCausalOutcome__";

	/// <summary>
	/// Gets the columns that share any edge with the outcome.
	/// </summary>
	public IReadOnlyCollection<string> ConnectedColumns { get; }

	/// <summary>
	/// Builds the network over the outcome vector and the column->values map.
	/// </summary>
	public BayesianStructuralSignal(IReadOnlyList<bool> outcomes, IReadOnlyDictionary<string, string[]> columnValues)
	{
		ArgumentNullException.ThrowIfNull(outcomes);
		ArgumentNullException.ThrowIfNull(columnValues);
		var caseCount = outcomes.Count;
		var table = new DataTable();
		table.Columns.Add(OutcomeInternalColumnName, typeof(string));
		var featureNames = new List<string>();
		foreach (var entry in columnValues)
		{
			// The length check happens before the reserved-name skip, so even a skipped column
			// must match the case count.
			if (entry.Value.Length != caseCount)
			{
				throw new ArgumentException($"Column '{entry.Key}' has {entry.Value.Length} values, expected {caseCount}.", nameof(columnValues));
			}
			// A caller column using the reserved name is dropped so it cannot replace the outcome.
			if (string.Equals(entry.Key, OutcomeInternalColumnName, StringComparison.Ordinal))
			{
				continue;
			}
			table.Columns.Add(entry.Key, typeof(string));
			featureNames.Add(entry.Key);
		}
		for (var index = 0; index < caseCount; index++)
		{
			var row = table.NewRow();
			// The outcome is encoded as the strings "True" and "False" because every table column
			// is a string.
			row[OutcomeInternalColumnName] = outcomes[index] ? "True" : "False";
			foreach (var feature in featureNames)
			{
				var value = columnValues[feature][index];
				// Null values become the "(null)" category so they are kept as their own state.
				row[feature] = value ?? "(null)";
			}
			table.Rows.Add(row);
		}
		var edges = new BayesianNetworkAnalysis().CalculateCausality(table);
		var connected = new HashSet<string>(StringComparer.Ordinal);
		// Only direct edges touching the outcome count, in either direction. Indirect paths are
		// not followed.
		foreach (var edge in edges)
		{
			if (string.Equals(edge.Parent, OutcomeInternalColumnName, StringComparison.Ordinal))
			{
				connected.Add(edge.Child);
			}
			else if (string.Equals(edge.Child, OutcomeInternalColumnName, StringComparison.Ordinal))
			{
				connected.Add(edge.Parent);
			}
		}
		ConnectedColumns = connected;
	}

	/// <summary>
	/// Returns <c>true</c> when every literal of <paramref name="rule"/> is about a column
	/// that is connected to the outcome in the learned network.
	/// </summary>
	public bool IsStructurallyCausal(DriverRule rule)
	{
		ArgumentNullException.ThrowIfNull(rule);
		// A rule with no literals returns true.
		foreach (var literal in rule.Literals)
		{
			if (!ConnectedColumns.Contains(literal.ColumnName))
			{
				return false;
			}
		}
		return true;
	}
}
