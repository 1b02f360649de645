using System;
using valdetor.Engine.Model;
using valdetor.Types;
using valdetor.Engine.Model.Super;

namespace valdetor.Engine.FilterAndCalculator.Filter.Attribute
{
	/// <summary>
	/// Filter to filter events using atributes
	/// </summary>
	public partial class FilterAttributeEvents : IFilter
	{
	}
}
