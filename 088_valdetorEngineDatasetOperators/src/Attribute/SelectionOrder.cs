/*
 * Picks first or last; First is 0, the enum's default.
 */
namespace valdetor.Engine.DatasetOperators.Attribute
{
	public enum SelectionOrder
	{
		First = 0,
		Last = 1
	}
}
