namespace valdetor.Engine.FilterAndCalculator.Calculator.Maps
{
	/// <summary>
	/// Enum MapLevelEnum
	/// </summary>
	public enum MapLevelEnum
	{
		/// <summary>
		/// The raw
		/// </summary>
		Raw = 1,
		/// <summary>
		/// The unique
		/// </summary>
		Unique = 2,
		/// <summary>
		/// The country
		/// </summary>
		Country = 3,
		/// <summary>
		/// The state
		/// </summary>
		State = 4,
		/// <summary>
		/// The city
		/// </summary>
		City = 5,
		/// <summary>
		/// The whole world: the located points (the editor offers it whatever attributes are set).
		/// </summary>
		World = 6,
		/// <summary>
		/// The region the points lie in: the located points too, as the locations hold no region field.
		/// </summary>
		Region = 7,
	}
}
