namespace valdetor.BlockViews.Visualization.Shared
{
	/// <summary>
	/// Constants used in BPMN visualization rendering.
	/// </summary>
	public static class VisualizationConstants
	{
		#region Sizing Constants

		/// <summary>
		/// Width of activity boxes in pixels.
		/// </summary>
		public const double ActivityWidth = 100;

		/// <summary>
		/// Height of activity boxes in pixels.
		/// </summary>
		public const double ActivityHeight = 30;

		/// <summary>
		/// Corner radius for rounded activity boxes.
		/// </summary>
		public const double ActivityCornerRadius = 4;

		/// <summary>
		/// Size of gateway diamonds in pixels.
		/// </summary>
		public const double GatewaySize = 30;

		/// <summary>
		/// Radius of start/end event circles in pixels.
		/// </summary>
		public const double EventRadius = 15;

		/// <summary>
		/// Horizontal gap between nodes in layout.
		/// </summary>
		public const double HorizontalGap = 20;

		/// <summary>
		/// Vertical gap between nodes in layout.
		/// </summary>
		public const double VerticalGap = 15;

		/// <summary>
		/// Diagonal length between nodes in layout.
		/// </summary>
		public const double DiagonalLength = 21.2;

		/// <summary>
		/// Padding at top of visualization.
		/// </summary>
		public const double PaddingTop = 20;

		/// <summary>
		/// Padding at bottom of visualization.
		/// </summary>
		public const double PaddingBottom = 20;

		/// <summary>
		/// Padding on left side of visualization.
		/// </summary>
		public const double PaddingLeft = 20;

		/// <summary>
		/// Padding on right side of visualization.
		/// </summary>
		public const double PaddingRight = 20;

		#endregion Sizing Constants

		#region Colors

		/// <summary>
		/// Stroke width for connection lines.
		/// </summary>
		public const double LineStrokeWidth = 2;

		/// <summary>
		/// Color for connection lines (hex).
		/// </summary>
		public const string LineColor = "#9CA3AF";

		/// <summary>
		/// Color for start events (hex).
		/// </summary>
		public const string StartEventColor = "#10B981";

		/// <summary>
		/// Color for end events (hex).
		/// </summary>
		public const string EndEventColor = "#EF4444";

		/// <summary>
		/// Color for gateways (hex).
		/// </summary>
		public const string GatewayColor = "#404040";

		/// <summary>
		/// Default activity box color (hex).
		/// </summary>
		public const string DefaultActivityColor = "#E5E7EB";

		/// <summary>
		/// Tau node background color (hex).
		/// </summary>
		public const string TauNodeColor = "#F3F4F6";

		/// <summary>
		/// Tau node border color (hex).
		/// </summary>
		public const string TauBorderColor = "#9CA3AF";

		#endregion Colors

		#region Text

		/// <summary>
		/// Maximum length of activity label before truncation.
		/// </summary>
		public const int MaxActivityLabelLength = 15;

		/// <summary>
		/// Estimated character width for text measurement.
		/// </summary>
		public const double CharacterWidthEstimate = 7.0;

		/// <summary>
		/// Padding for text within activity boxes.
		/// </summary>
		public const double LabelPadding = 16;

		/// <summary>
		/// Font size for activity labels.
		/// </summary>
		public const double LabelFontSize = 11;

		/// <summary>
		/// Font size for small labels (gateway, events, etc.).
		/// </summary>
		public const double SmallLabelFontSize = 10;

		/// <summary>
		/// Default text color (hex).
		/// </summary>
		public const string DefaultTextColor = "#000000";

		/// <summary>
		/// Light text color for dark backgrounds (hex).
		/// </summary>
		public const string LightTextColor = "#FFFFFF";

		/// <summary>
		/// Muted text color (hex).
		/// </summary>
		public const string MutedTextColor = "#6B7280";

		/// <summary>
		/// Tau symbol text color (hex).
		/// </summary>
		public const string TauTextColor = "#9CA3AF";

		#endregion Text
	}
}
