/*
 * Defines the "Single Value" dashboard panel type. It accepts only non-null data whose runtime
 * type is exactly one of eleven listed scalar types, and it names SingleValueDashboardComponent as
 * the component that renders the data. New panels of this type start two units wide and one unit
 * high.
 */
using System;
using valdetor.Engine.Blocks;
using valdetor.Engine.Blocks.Selectors;

namespace valdetor.Studio.Dashboard.Panels.SingleValue
{
	public class DashboardPanelSingleValue : DashboardPanelBase
	{
		public override string GetPanelTypeDisplayName()
		{
			return "Single Value";
        }

        public override bool IsDataValid(object data)
        {
            // Null is rejected here because IsDataTypeValid needs a Type, and calling GetType on
            // null would throw.
            if (data == null)
                return false;
            return IsDataTypeValid(data.GetType());
        }


        /// <summary>
        /// The checks compare types for exact equality, so decimal, nullable wrappers, enums and
        /// every other type return false.
        /// </summary>
        public override bool IsDataTypeValid(Type dataType)
        {
            if (dataType == typeof(string))
                return true;
            if (dataType == typeof(byte))
                return true;
            if (dataType == typeof(short))
                return true;
            if (dataType == typeof(int))
                return true;
            if (dataType == typeof(long))
                return true;
            if (dataType == typeof(float))
                return true;
            if (dataType == typeof(double))
                return true;
            if (dataType == typeof(DateTime))
                return true;
            if (dataType == typeof(DateTimeOffset))
                return true;
			if (dataType == typeof(TimeSpan))
				return true;
			if (dataType == typeof(bool))
				return true;

			return false;
		}


		public override Type GetDisplayComponentType()
		{
			return typeof(SingleValueDashboardComponent);
		}
		public override int DefaultSizeX { get; set; } = 2;

		public override int DefaultSizeY { get; set; } = 1;
	}
}
