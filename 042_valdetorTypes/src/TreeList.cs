/*
 * Holds top-level tree nodes and reshapes them for display. CreateCompactTree keeps the largest
 * nodes at each level and folds the rest into an "Other" node, changing the original items'
 * values; ChangeNullOrEmptyToBlank renames unnamed nodes on two levels;
 * ConvertToDataTableTwoColumns flattens two levels into a table.
 */
using System.Data;

namespace valdetor.Types
{
	public class TreeList
	{
		public List<TreeDataItem> List { get; set; }

		public TreeList(TreeDataItem[] items)
		{
			List = new List<TreeDataItem>(items);
		}

		public TreeList()
		{
			List = new List<TreeDataItem>();
		}

		public void Add(TreeDataItem item)
		{
			List.Add(item);
		}

		public TreeDataItem[] ToArray()
		{
			return List.ToArray();
		}

		public DataTable ConvertToDataTableTwoColumns(string columnName1, string columnName2)
		{
			var table = new DataTable();
			table.Columns.Add(columnName1, typeof(string));
			table.Columns.Add(columnName2, typeof(string));
			table.Columns.Add("Value", typeof(double));

			foreach (var parent in List)
			{
				// Only parent-child pairs produce rows; a parent with no children is left out.
				if (parent != null && parent.Children != null)
				{
					foreach (var child in parent.Children)
					{
						var row = table.NewRow();
						row[0] = parent.Name;
						row[1] = child.Name;
						row[2] = child.Value;
						table.Rows.Add(row);
					}
				}
			}

			return table;
		}

		public TreeList CreateCompactTree(double combinePercentage, int maxNodes)
		{
			return new TreeList(CompactTreeItemsRecursive(ToArray(), combinePercentage, maxNodes));
		}

		private static TreeDataItem[] CompactTreeItemsRecursive(TreeDataItem[] treeData, double combinePercentage, int maxNodes)
		{
			// Parents take the sum of their direct children's values before sorting.
			foreach (var item in treeData)
			{
				if (item.Children != null)
					item.Value = item.Children.Select(p => p.Value).Sum();
			}

			double total = treeData.Sum(p => p.Value);
			// Nodes are kept until the running total reaches this share, e.g. values 50, 30, 15, 5
			// with combinePercentage 0.1 give threshold 90: 50, 30 and 15 are kept (95), and 5
			// goes into Other.
			double threshold = (1 - combinePercentage) * total;

			var result = new TreeList();
			var other = new TreeDataItem { Name = "Other", Value = 0 };
			double accumulated = 0;

			foreach (var item in treeData.OrderByDescending(p => p.Value))
			{
				// Both conditions only get stricter, so once a node spills into Other every later
				// node does too, and zero or negative ones are dropped; Other is added beyond
				// maxNodes.
				if (result.List.Count < maxNodes && accumulated < threshold)
				{
					result.Add(item);
					accumulated += item.Value;
				}
				else if (item.Value > 0)
				{
					other.Value += item.Value;
					accumulated += item.Value;

					if (item.Children != null)
						other.AddChildren(item.Children);
				}
			}

			if (other.Value > 0)
			{
				// Children gathered from folded nodes are merged so that Other has one child per
				// name.
				if (other.Children != null)
					other.CombineChildren();

				result.Add(other);
			}

			foreach (var item in result.List)
			{
				if (item.Children != null)
					item.Children = CompactTreeItemsRecursive(item.Children, combinePercentage, maxNodes).ToArray();
			}

			return result.ToArray();
		}

		public void ChangeNullOrEmptyToBlank()
		{
			foreach (var item in List)
			{
				if (item != null && string.IsNullOrEmpty(item.Name))
					item.Name = "(blank)";

				if (item != null && item.Children != null)
				{
					foreach (var child in item.Children)
					{
						if (string.IsNullOrEmpty(child.Name))
							child.Name = "(blank)";
					}
				}
			}
		}

		public static TreeDataItem[] ConvertTwoLevelDataTableToTreemapData(DataTable Data, string parentColumnName, string childColumnName, string valueColumnName)
		{
			// Null names from DBNull cells group together; the value column must hold non-null
			// doubles for Field<double>.
			return Data.AsEnumerable()
				.GroupBy(row => row.Field<string>(parentColumnName))
				.Select(grp => new TreeDataItem
				{
					Name = grp.Key,
					Value = grp.Sum(p => p.Field<double>(valueColumnName)),
					Children = grp
						.GroupBy(row => row.Field<string>(childColumnName))
						.Select(subGroup => new TreeDataItem
						{
							Name = subGroup.Key,
							Value = subGroup.Sum(p => p.Field<double>(valueColumnName))
						})
						.ToArray()
				})
				.ToArray();
		}
	}
}
