using System;

namespace valdetor.Studio.Blazor.Grid
{
	/// <summary>
	/// This is the default row header formatter that gets added to the grid when you do not
	/// add your own row header formatter.  This formatter simply calls to default formatter.
	/// </summary>
	public class DefaultRowHeaderFormatter : IRowHeaderFormatter
	{

		private IGridFormatter DefaultFormatter { get; set; } = new DefaultGridFormatter();

		public DefaultRowHeaderFormatter() 
		{
			DefaultFormatter = new DefaultGridFormatter();
		}

		/// <summary>
		/// The column index is ignored; row headers format exactly like cells, with no column name
		/// passed.
		/// </summary>
		public string Format(int columnIndex, object value, Type dataType) 
		{
			return DefaultFormatter.Format(value, dataType, null);
		}
	}
}
