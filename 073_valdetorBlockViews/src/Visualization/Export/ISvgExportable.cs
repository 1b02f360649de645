using System;

namespace valdetor.BlockViews.Visualization.Export
{
	/// <summary>
	/// Interface for block views that support SVG and image export.
	/// </summary>
	public interface ISvgExportable
	{
		/// <summary>
		/// Renders the visualization content to an SVG string.
		/// </summary>
		/// <param name="width">The desired width of the SVG.</param>
		/// <param name="height">The desired height of the SVG.</param>
		/// <returns>SVG string representation of the content.</returns>
		string RenderToSvgString(double width, double height);

		/// <summary>
		/// Gets the natural/preferred dimensions for export.
		/// </summary>
		/// <returns>Tuple containing the width and height.</returns>
		(double Width, double Height) GetNaturalDimensions();
	}
}
