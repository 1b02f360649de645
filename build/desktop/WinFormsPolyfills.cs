// The newer Windows Forms APIs (.NET Core 3+) that galviZa's forms call and net48's Windows Forms lacks.
// C# 14 extension members, so the callers' code stays as written. On Windows they use the Win32 calls the
// newer Windows Forms makes; Mono has no user32, so there SetHighDpiMode reports false and the placeholder
// text is kept but not drawn.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Windows.Forms
{
	/// <summary>The DPI modes of Application.SetHighDpiMode.</summary>
	public enum HighDpiMode
	{
		DpiUnaware,
		SystemAware,
		PerMonitor,
		PerMonitorV2,
		DpiUnawareGdiScaled,
	}

	internal static class WinFormsPolyfills
	{
		private const int EM_SETCUEBANNER = 0x1501;
		private static readonly ConditionalWeakTable<TextBox, string> Placeholders = new ConditionalWeakTable<TextBox, string>();

		[DllImport("user32.dll")]
		private static extern bool SetProcessDPIAware();

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam);

		extension(Application)
		{
			/// <summary>Makes the process DPI aware (any mode but DpiUnaware); false where that cannot be done.</summary>
			public static bool SetHighDpiMode(HighDpiMode highDpiMode)
			{
				if (highDpiMode == HighDpiMode.DpiUnaware) return true;
				try
				{
					return SetProcessDPIAware();
				}
				catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
				{
					return false;
				}
			}
		}

		extension(TextBox box)
		{
			/// <summary>The grey text shown while the box is empty (the edit control's cue banner).</summary>
			public string PlaceholderText
			{
				get => Placeholders.TryGetValue(box, out var text) ? text : string.Empty;
				set
				{
					Placeholders.Remove(box);
					Placeholders.Add(box, value ?? string.Empty);
					if (box.IsHandleCreated) SetCueBanner(box);
					else box.HandleCreated += (_, _) => SetCueBanner(box);
				}
			}
		}

		private static void SetCueBanner(TextBox box)
		{
			if (Environment.OSVersion.Platform != PlatformID.Win32NT) return;
			SendMessage(box.Handle, EM_SETCUEBANNER, IntPtr.Zero, box.PlaceholderText);
		}
	}
}
