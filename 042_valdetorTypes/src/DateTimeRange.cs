/*
 * Optional start and end times; the empty constructor leaves both null, the other sets both.
 */
namespace valdetor.Types
{
	public struct DateTimeRange
	{
		public DateTime? StartDate { readonly get; set; }
		public DateTime? EndDate { readonly get; set; }

		public DateTimeRange() { }

		public DateTimeRange(DateTime startDate, DateTime endDate) : this()
		{
			StartDate = startDate;
			EndDate = endDate;
		}
	}
}
