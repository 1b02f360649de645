namespace valdetor.Engine.FilterAndCalculator.Calculator.Resource;

/// <summary>
/// Represents a piece of work with its grouping and work value
/// </summary>
public class WorkPiece
{

	/// <summary>
	/// Gets or sets the group identifier for this work piece
	/// </summary>
	public string Group { get; set; }

	/// <summary>
	/// Gets or sets the work value assigned to this piece
	/// </summary>
	public double Work { get; set; }

	/// <summary>
	/// Gets the split number for this work piece, indicating its division level
	/// </summary>
	public int Split { get; internal set; }
}
