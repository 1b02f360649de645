/*
 * A modal confirmation dialog for uninstalling: the Uninstall button closes it with
 * DialogResult.OK and Cancel closes it with DialogResult.Cancel. The caller reads the result and
 * RemoveData afterwards. Ticking the checkbox shows a red warning panel and sets RemoveData. The
 * window icon loads from a Resources folder beside the executable, and a warning triangle is
 * painted by hand.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using torvoVan.UI;

namespace torvoVan.Forms
{
    public class UninstallConfirmDialog : Form
    {
        private System.ComponentModel.IContainer components;
        private Panel panelMain;
        private Panel panelWarningIcon;
        private Label lblTitle;
        private Label lblDescription;
        private CheckBox chkRemoveData;
        private Panel panelWarning;
        private Label lblWarning;
        private Panel panelFooter;
        private Button btnUninstall;
        private Button btnCancel;

        /// <summary>
        /// Updated on every checkbox toggle, not only on confirm, so cancelling after ticking the
        /// box leaves it true.
        /// </summary>
        public bool RemoveData { get; private set; }

        public UninstallConfirmDialog()
        {
            InitializeComponent();
            LoadIcon();
            // This matches the checkbox, which starts unchecked.
            RemoveData = false;
        }

        private void LoadIcon()
        {
            try
            {
                // Resolved against the application base directory rather than the current working
                // directory. A missing file just leaves the default icon.
                var iconPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "valdetor.ico");
                if (System.IO.File.Exists(iconPath))
                {
                    Icon = new Icon(iconPath);
                }
            }
            catch
            {
                // Ignore icon load errors
            }
        }

        private void chkRemoveData_CheckedChanged(object sender, EventArgs e)
        {
            // The warning is visible only while data removal is selected.
            panelWarning.Visible = chkRemoveData.Checked;
            RemoveData = chkRemoveData.Checked;
        }

        private void btnUninstall_Click(object sender, EventArgs e)
        {
            // Re-read here so the value always matches the box at the moment of confirmation.
            RemoveData = chkRemoveData.Checked;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Only the components container is disposed here; child controls are disposed by the
            // base Form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            panelMain = new Panel();
            panelWarningIcon = new Panel();
            lblTitle = new Label();
            lblDescription = new Label();
            chkRemoveData = new CheckBox();
            panelWarning = new Panel();
            lblWarning = new Label();
            panelFooter = new Panel();
            btnUninstall = new Button();
            btnCancel = new Button();
            SuspendLayout();

            // Form
            AutoScaleDimensions = new SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = InstallerColors.Background;
            ClientSize = new Size(480, 320);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UninstallConfirmDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Uninstall cyraNex Desktop";

            // Main panel
            panelMain.BackColor = InstallerColors.Background;
            panelMain.Dock = DockStyle.Fill;
            panelMain.Padding = new Padding(30, 20, 30, 10);

            // Warning icon
            panelWarningIcon.Location = new Point(30, 20);
            panelWarningIcon.Size = new Size(60, 60);
            panelWarningIcon.Paint += PanelWarningIcon_Paint;

            // Title
            lblTitle.AutoSize = false;
            lblTitle.Font = InstallerFonts.Title;
            lblTitle.ForeColor = InstallerColors.TextPrimary;
            lblTitle.Location = new Point(100, 25);
            lblTitle.Size = new Size(350, 30);
            lblTitle.Text = "Uninstall cyraNex Desktop?";

            // Description
            lblDescription.AutoSize = false;
            lblDescription.Font = InstallerFonts.Body;
            lblDescription.ForeColor = InstallerColors.TextSecondary;
            lblDescription.Location = new Point(100, 55);
            lblDescription.Size = new Size(350, 50);
            lblDescription.Text = "This will remove the application, shortcuts, and registry entries. Logs will be kept for troubleshooting.";

            // Remove data checkbox
            chkRemoveData.AutoSize = false;
            chkRemoveData.Font = InstallerFonts.Body;
            chkRemoveData.ForeColor = InstallerColors.TextPrimary;
            chkRemoveData.Location = new Point(30, 120);
            chkRemoveData.Size = new Size(420, 24);
            chkRemoveData.Text = "Also remove all data (database, event logs, storage)";
            chkRemoveData.CheckedChanged += new EventHandler(chkRemoveData_CheckedChanged);

            // Warning panel
            panelWarning.BackColor = Color.FromArgb(255, 240, 240);
            panelWarning.Location = new Point(30, 155);
            panelWarning.Size = new Size(420, 70);
            panelWarning.Visible = false;
            panelWarning.Padding = new Padding(12);

            // Warning label
            lblWarning.AutoSize = false;
            lblWarning.Font = InstallerFonts.Body;
            lblWarning.ForeColor = InstallerColors.Danger;
            lblWarning.Location = new Point(12, 10);
            lblWarning.Size = new Size(396, 50);
            lblWarning.Text = "WARNING: This cannot be undone. You will lose all your projects and analysis data in cyraNex.";

            panelWarning.Controls.Add(lblWarning);

            // Footer panel
            panelFooter.BackColor = InstallerColors.FooterBackground;
            panelFooter.Dock = DockStyle.Bottom;
            panelFooter.Height = 60;
            panelFooter.Padding = new Padding(20, 14, 20, 14);

            // Cancel button
            btnCancel.BackColor = InstallerColors.Background;
            btnCancel.FlatStyle = FlatStyle.Flat;
            btnCancel.FlatAppearance.BorderColor = InstallerColors.BorderColor;
            btnCancel.Font = InstallerFonts.Button;
            btnCancel.ForeColor = InstallerColors.TextSecondary;
            btnCancel.Location = new Point(370, 14);
            btnCancel.Size = new Size(90, 32);
            btnCancel.Text = "Cancel";
            btnCancel.Click += new EventHandler(btnCancel_Click);

            // Uninstall button
            btnUninstall.BackColor = InstallerColors.Danger;
            btnUninstall.FlatStyle = FlatStyle.Flat;
            btnUninstall.FlatAppearance.BorderSize = 0;
            btnUninstall.Font = InstallerFonts.Button;
            btnUninstall.ForeColor = Color.White;
            btnUninstall.Location = new Point(268, 14);
            btnUninstall.Size = new Size(90, 32);
            btnUninstall.Text = "Uninstall";
            btnUninstall.Click += new EventHandler(btnUninstall_Click);

            // Add controls to panels
            panelMain.Controls.Add(panelWarningIcon);
            panelMain.Controls.Add(lblTitle);
            panelMain.Controls.Add(lblDescription);
            panelMain.Controls.Add(chkRemoveData);
            panelMain.Controls.Add(panelWarning);
            panelFooter.Controls.Add(btnUninstall);
            panelFooter.Controls.Add(btnCancel);

            Controls.Add(panelMain);
            Controls.Add(panelFooter);

            ResumeLayout(false);
        }

        private void PanelWarningIcon_Paint(object? sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            if (!(sender is Panel panel)) return;

            // Draw warning triangle
            int size = Math.Min(panel.Width, panel.Height) - 4;
            // Centres the square that holds the triangle. For the 60x60 panel, size is 56 and x =
            // y = 2, giving vertices (30,4), (56,56) and (4,56).
            int x = (panel.Width - size) / 2;
            int y = (panel.Height - size) / 2;

            Point[] points = new Point[]
            {
                new Point(x + size / 2, y + 2),
                new Point(x + size - 2, y + size - 2),
                new Point(x + 2, y + size - 2)
            };

            using (var brush = new SolidBrush(Color.FromArgb(255, 193, 7)))
            {
                g.FillPolygon(brush, points);

                // Draw exclamation
                using (var textBrush = new SolidBrush(Color.Black))
                using (var font = new Font("Segoe UI", 24, FontStyle.Bold))
                {
                    var textSize = g.MeasureString("!", font);
                    float textX = x + (size - textSize.Width) / 2;
                    // The extra 5 pixels push the "!" down into the wider lower part of the
                    // triangle.
                    float textY = y + (size - textSize.Height) / 2 + 5;
                    g.DrawString("!", font, textBrush, textX, textY);
                }
            }
        }
    }
}
