/*
 * A named, valued tree node whose children can be appended or merged by name.
 */
namespace valdetor.Types
{
	public class TreeDataItem
	{
		public string Name { get; set; }
		public double Value { get; set; }
		public TreeDataItem[] Children { get; set; }

		public void AddChildren(TreeDataItem[] newChildren)
		{
			if (Children == null)
			{
				Children = newChildren;
				return;
			}

			var combined = new List<TreeDataItem>(Children);
			combined.AddRange(newChildren);
			Children = combined.ToArray();
		}

		public void CombineChildren()
		{
			if (Children == null)
				return;

			// Merging sums values per name and drops grandchildren, e.g. [A:2, B:1, A:3] becomes
			// [A:5, B:1].
			var grouped = Children
				.GroupBy(child => child.Name)
				.Select(grp => new TreeDataItem { Name = grp.Key, Value = grp.Sum(p => p.Value) });

			Children = grouped.ToArray();
		}
	}
}
