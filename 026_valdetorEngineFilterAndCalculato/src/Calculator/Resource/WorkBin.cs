using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdetor.Engine.FilterAndCalculator.Calculator.Resource;

/// <summary>
/// Represents a bin of work assigned to a resource, containing work pieces grouped by category
/// </summary>
public class WorkBin
{

	/// <summary>
	/// Gets or sets the resource identifier that this work bin belongs to
	/// </summary>
	public string Resource { get; set; }

	/// <summary>
	/// Gets or sets the list of work pieces contained in this work bin
	/// </summary>
	public List<WorkPiece> WorkList { get; set; } = new List<WorkPiece>();

	/// <summary>
	/// Gets or sets the ideal amount of work this resource should handle
	/// </summary>
	public double IdealWork { get; internal set; }

	/// <summary>
	/// Calculates the total workload currently assigned to this resource
	/// </summary>
	/// <returns>The sum of all work pieces' work values</returns>
	public double GetWorkLoad()
	{
		// An empty work list gives a load of zero; the value can be negative if any piece carries
		// negative work.
		return WorkList.Sum(x => x.Work);
	}


	/// <summary>
	/// Calculates the remaining capacity for this resource
	/// </summary>
	/// <returns>The difference between ideal work and current workload</returns>
	public double GetCapacity()
	{
		// Negative when the bin is overloaded, for example an ideal of 100 against a load of 130
		// gives -30.
		return IdealWork - GetWorkLoad();
	}

	/// <summary>
	/// Generates a formatted string of work pieces ordered by their group
	/// </summary>
	/// <returns>A comma-separated string of work pieces ordered by group name</returns>
	public string GetOrderedItemText()
	{
		StringBuilder output = new StringBuilder();

		// OrderBy is a stable sort, so pieces with the same group keep their list order; OrderBy
		// ignores the order of WorkList itself.
		var workPieces = WorkList
			.OrderBy(p => p.Group)
			.ToArray();

		// A group name appears once per piece, so a group split across pieces repeats in the
		// output; an empty bin gives an empty string.
		for (int i = 0; i < workPieces.Length; i++)
		{
			if (i > 0)
			{
				output.Append(", ");
			}
			output.Append($"{workPieces[i].Group}");
		}

		return output.ToString();
	}

	/// <summary>
	/// Generates an advanced formatted string including group, split, and work values for each piece
	/// </summary>
	/// <returns>A comma-separated string with format "Group_Split_Value" for each work piece</returns>
	public string GetAdvancedText()
	{
		StringBuilder output = new StringBuilder();

		for (int i = 0; i < WorkList.Count; i++)
		{
			if (i > 0)
			{
				output.Append(", ");
			}
			var item = WorkList[i];
			// Work is rounded to a whole number for display, so 12.6 prints as 13; pieces are
			// listed in list order, not by group.
			output.Append($"{item.Group}_{item.Split}_{item.Work:0}");
		}

		return output.ToString();
	}

	/// <summary>
	/// Checks if this work bin contains a specific work group
	/// </summary>
	/// <param name="Group">The group identifier to search for</param>
	/// <returns>True if the work bin contains at least one piece of the specified group; otherwise, false</returns>
	public bool HasWorkItem(string Group)
	{
		// Uses ordinal string equality, so the match is case-sensitive.
		return WorkList.Any(x => x.Group == Group);
	}
}
