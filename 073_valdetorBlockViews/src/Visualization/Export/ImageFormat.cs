namespace valdetor.BlockViews.Visualization.Export
{
	/// <summary>
	/// Supported export image formats.
	/// </summary>
	public enum ImageFormat
	{
		/// <summary>
		/// PNG format - lossless compression, supports transparency.
		/// </summary>
		Png,

		/// <summary>
		/// JPEG format - lossy compression, smaller file size.
		/// </summary>
		Jpeg,

		/// <summary>
		/// SVG vector format - scalable, ideal for print.
		/// </summary>
		Svg
	}
}
