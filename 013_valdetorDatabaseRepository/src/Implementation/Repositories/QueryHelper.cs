using System.Linq;

namespace valdetor.DatabaseRepository.Implementation.Repositories
{
	/// <summary>
	/// Helpers shared by the repositories' queries.
	/// </summary>
	internal static class QueryHelper
	{
		/// <summary>
		/// Sort orders are spaced 10000 apart so items can later be placed between two others.
		/// </summary>
		public const decimal OrderStep = 10000;

		/// <summary>
		/// The order that puts a new item after every existing one: the highest order plus one
		/// step, or one step when there are none.
		/// </summary>
		public static decimal GenerateNewOrderAtEnd(IQueryable<decimal> existingOrders)
		{
			var orders = existingOrders.AsEnumerable().ToArray();

			return orders.Length > 0 ? orders.Max() + OrderStep : OrderStep;
		}
	}
}
