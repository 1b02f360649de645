using System.Drawing;

namespace welmeTro.UI
{
	/// <summary>The colours of the installer's pages: a white page, a blue header and accents, grey text.</summary>
	public static class InstallerColors
	{
		public static readonly Color PrimaryBlue = Color.FromArgb(0, 95, 184);
		public static readonly Color AccentBlue = Color.FromArgb(0, 120, 212);
		public static readonly Color HeaderBackground = Color.FromArgb(0, 95, 184);
		public static readonly Color Background = Color.White;
		public static readonly Color SurfaceLight = Color.FromArgb(245, 246, 248);
		public static readonly Color FooterBackground = Color.FromArgb(240, 241, 243);
		public static readonly Color BorderColor = Color.FromArgb(200, 203, 208);
		public static readonly Color BorderLight = Color.FromArgb(225, 228, 232);
		public static readonly Color TextPrimary = Color.FromArgb(32, 33, 36);
		public static readonly Color TextSecondary = Color.FromArgb(95, 99, 104);
		public static readonly Color TextLight = Color.White;
		public static readonly Color Success = Color.FromArgb(16, 124, 16);
		public static readonly Color Error = Color.FromArgb(196, 43, 28);
		public static readonly Color Danger = Color.FromArgb(196, 43, 28);
	}

	/// <summary>The fonts of the installer's pages, from the largest (Hero) to the smallest (Small).</summary>
	public static class InstallerFonts
	{
		private const string Family = "Segoe UI";
		public static readonly Font Hero = new Font(Family, 20f, FontStyle.Bold);
		public static readonly Font Title = new Font(Family, 14f, FontStyle.Bold);
		public static readonly Font Heading = new Font(Family, 12f, FontStyle.Bold);
		public static readonly Font Subheading = new Font(Family, 10.5f, FontStyle.Regular);
		public static readonly Font Body = new Font(Family, 9.5f, FontStyle.Regular);
		public static readonly Font Button = new Font(Family, 9.5f, FontStyle.Bold);
		public static readonly Font Small = new Font(Family, 8.5f, FontStyle.Regular);
	}
}
