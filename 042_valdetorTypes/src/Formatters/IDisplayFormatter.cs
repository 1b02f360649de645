/*
 * Defines typed and untyped formatter contracts; the untyped one adds IsValidType.
 */
using System.Data.Common;

namespace valdetor.Types.Formatters
{
	public interface IDisplayFormatter<in T>
	{
		string Format(T value);
	}

	public interface IDisplayFormatter : IDisplayFormatter<object>
	{
		bool IsValidType(object value);
	}
}
