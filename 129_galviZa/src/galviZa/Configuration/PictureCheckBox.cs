/*
 * Shows a pass/fail indicator: SetCheck loads check.png or wrong.png from the executable's folder
 * into the picture box, or paints its background green or red when the file is missing or loading
 * throws.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace galviZa.Configuration;

/// <summary>
///   Custom control that displays a picture that represents the check state.
/// </summary>
public partial class PictureCheckBox : UserControl
{
	public PictureCheckBox()
	{
		InitializeComponent();
	}

	private void PictureCheckBox_Load(object? sender, EventArgs e)
	{
	}

	public void SetCheck(bool check)
	{
		try
		{
			var path = Path.GetDirectoryName(Application.ExecutablePath);
			
			string? file = null;
			if (path != null)
			{
				if (check)
				{
					file = Path.Combine(path, "check.png");
				}
				else
				{
					file = Path.Combine(path, "wrong.png");
				}
			}

			// Without the file, only the background changes, so an image from an earlier call
			// stays shown.
			if (file != null && File.Exists(file))
			{
				pictureBox1.Image = new Bitmap(file);
			}
			else
			{
				if (check)
				{
					pictureBox1.BackColor = Color.Green;
				}
				else
				{
					pictureBox1.BackColor = Color.Red;
				}
			}
		}
		catch
		{
			pictureBox1.BackColor = Color.Red;
		}
	}

	public void ClearCheck()
	{
		// A background color set by the fallback path is not reset here.
		pictureBox1.Image = null;
	}
}
