namespace valdetor.Engine.FilterAndCalculator
{
	/// <summary>
	/// Interface INeedNotebook
	/// </summary>
	public interface INeedNotebook
	{
		/// <summary>
		/// Gets or sets the query notebook.
		/// </summary>
		/// <value>The query notebook.</value>
		IQueryNotebook QueryNotebook { get; set; }
	}
}
