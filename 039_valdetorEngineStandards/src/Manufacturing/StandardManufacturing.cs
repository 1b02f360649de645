using valdetor.Engine.Model.Super;

namespace valdetor.Engine.Standards.Manufacturing
{
	/// <summary>
	/// Manufacturing Standard Information mining model
	/// </summary>
	public class StandardManufacturing
	{
		/// <summary>
		/// Holds no state and runs no checks; unlike the other standards it does not implement
		/// IStandardChecker.
		/// </summary>
		public StandardManufacturing()
		{
		}
    }
}
