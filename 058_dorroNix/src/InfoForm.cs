/*
 * Shows a fixed-size dialog reporting the installed state of an IIS website, a Windows service,
 * registry entries and component folders. The constructor builds every control first, then fills
 * in the logo, the assembly version and the installation data. The data comes from
 * InstallationInfoHelper.GetInstallationInfo, and PopulateUI writes it into value labels and list
 * rows, colouring each by status. The Refresh button runs the same query and fill again on the
 * same controls. If the query throws, only the overall status label changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;

namespace dorroNix
{
    /// <summary>
    /// Information form that displays the installation status of the web site, service, registry and components.
    /// </summary>
    public class InfoForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureLogo;
        private Label lblTitle;
        private Label lblOverallStatus;
        private TabControl tabControl;
        private TabPage tabOverview;
        private TabPage tabComponents;

        // Overview tab
        private GroupBox groupIIS;
        /// <summary>
        /// Each caption label pairs with a Value label; only the Value labels are rewritten by
        /// PopulateUI.
        /// </summary>
        private Label lblIISSite;
        private Label lblIISSiteValue;
        private Label lblIISStatus;
        private Label lblIISStatusValue;
        private Label lblIISPath;
        private Label lblIISPathValue;
        private Label lblAppPool;
        private Label lblAppPoolValue;
        private Label lblAppPoolStatus;
        private Label lblAppPoolStatusValue;
        private Label lblBindings;
        private Label lblBindingsValue;

        private GroupBox groupService;
        private Label lblServiceName;
        private Label lblServiceNameValue;
        private Label lblServiceStatus;
        private Label lblServiceStatusValue;
        private Label lblServicePath;
        private Label lblServicePathValue;
        private Label lblServiceStartType;
        private Label lblServiceStartTypeValue;

        private GroupBox groupRegistry;
        private Label lblPrograms;
        private Label lblProgramsValue;
        private Label lblRegVersion;
        private Label lblRegVersionValue;
        private Label lblInstallDate;
        private Label lblInstallDateValue;
        private Label lblInstallPath;
        private Label lblInstallPathValue;
        private Label lblRegInstallPath;
        private Label lblRegInstallPathValue;

        // Components tab
        private ListView listComponents;

        private Button btnClose;
        private Button btnRefresh;
        private Label lblVersion;

        /// <summary>
        /// Initializes the InfoForm.
        /// </summary>
        public InfoForm()
        {
            // Must run first: the load methods below write into controls that are null until
            // InitializeComponent creates them.
            InitializeComponent();
            LoadLogo();
            LoadVersion();
            LoadInstallationInfo();
        }

        /// <summary>
        /// Tries a PNG logo next to the executable, then a WebP file of the same name, and leaves
        /// the picture box empty if neither loads.
        /// </summary>
        private void LoadLogo()
        {
            // Any failure, including an image format that Image.FromFile cannot decode, is
            // swallowed so a missing logo never stops the form from opening.
            try
            {
                var baseDir = AppDomain.CurrentDomain.BaseDirectory;
                var imagesDir = Path.Combine(baseDir, "Images");
                var logoPath = Path.Combine(imagesDir, "valdetor-logo-150x50px.png");

                if (File.Exists(logoPath))
                {
                    pictureLogo.Image = Image.FromFile(logoPath);
                }
                else
                {
                    logoPath = Path.Combine(imagesDir, "valdetor-logo-150x50px.webp");
                    if (File.Exists(logoPath))
                    {
                        pictureLogo.Image = Image.FromFile(logoPath);
                    }
                }
            }
            catch
            {
                // Ignore logo loading errors
            }
        }

        private void LoadVersion()
        {
            try
            {
                var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // If the assembly has no version, the null interpolates as empty text and the
                // label reads "dorroNix v".
                lblVersion.Text = $"dorroNix v{version}";
            }
            catch
            {
                // Keeps the bare product name if reading the assembly version throws.
                lblVersion.Text = "dorroNix";
            }
        }

        /// <summary>
        /// Shared by the constructor and the Refresh button. On failure, the other labels keep
        /// whatever they showed before: "..." on first load, or the previous results on refresh.
        /// </summary>
        private void LoadInstallationInfo()
        {
            try
            {
                var info = InstallationInfoHelper.GetInstallationInfo();
                PopulateUI(info);
            }
            catch (Exception ex)
            {
                lblOverallStatus.Text = "Error: " + ex.Message;
                lblOverallStatus.ForeColor = Color.Red;
            }
        }

        private void PopulateUI(DiagnosticInfo info)
        {
            // Overall status
            var overallStatus = info.GetOverallStatus();
            // The status text picks the colour: INSTALLED is green, NOT INSTALLED is gray, and any
            // other value is orange.
            lblOverallStatus.Text = "Status: " + overallStatus;
            lblOverallStatus.ForeColor = overallStatus switch
            {
                "INSTALLED" => Color.Green,
                "NOT INSTALLED" => Color.Gray,
                _ => Color.Orange
            };

            // IIS
            lblIISSiteValue.Text = info.IISSiteName ?? "N/A";
            lblIISStatusValue.Text = info.IISSiteStatus ?? "N/A";
            // Site and app pool states go through GetStatusColor, while the service state uses
            // GetServiceStatusColor because it has its own set of names.
            lblIISStatusValue.ForeColor = GetStatusColor(info.IISSiteStatus);
            lblIISPathValue.Text = info.IISPhysicalPath ?? "N/A";
            // The existence marker is appended only when a path was reported, so a null path shows
            // plain "N/A" with no marker.
            if (!string.IsNullOrEmpty(info.IISPhysicalPath))
            {
                lblIISPathValue.Text += info.IISPathExists ? " [OK]" : " [MISSING]";
                if (!info.IISPathExists)
                {
                    lblIISPathValue.ForeColor = Color.Red;
                }
            }
            lblAppPoolValue.Text = info.AppPoolName ?? "N/A";
            lblAppPoolStatusValue.Text = info.AppPoolStatus ?? "N/A";
            lblAppPoolStatusValue.ForeColor = GetStatusColor(info.AppPoolStatus);
            // For example, two bindings become one line such as "A, B", and an empty list shows
            // "None".
            lblBindingsValue.Text = info.Bindings.Count > 0 ? string.Join(", ", info.Bindings) : "None";

            // Service
            lblServiceNameValue.Text = info.ServiceDisplayName ?? info.ServiceName ?? "N/A";
            // Falls back from the display name to the service name, then to "N/A".
            lblServiceStatusValue.Text = info.ServiceStatus ?? "N/A";
            lblServiceStatusValue.ForeColor = GetServiceStatusColor(info.ServiceStatus);
            lblServicePathValue.Text = info.ServiceExePath ?? "N/A";
            // Unlike the IIS path, an existing service path gets no "[OK]" suffix; only a missing
            // one is marked.
            if (!string.IsNullOrEmpty(info.ServiceExePath) && !info.ServicePathExists)
            {
                lblServicePathValue.Text += " [MISSING]";
                lblServicePathValue.ForeColor = Color.Red;
            }
            lblServiceStartTypeValue.Text = info.ServiceStartType ?? "N/A";

            // Components
            listComponents.Items.Clear();
            foreach (var comp in info.Components)
            {
                var item = new ListViewItem(comp.Name);
                // The sub-items must follow the column order set in InitializeComponent: Status,
                // Path, Size, Files, after the name column.
                item.SubItems.Add(comp.Exists ? "OK" : "MISSING");
                item.SubItems.Add(comp.Path);
                // Size and file count are shown only for components that exist; missing ones show
                // "-".
                item.SubItems.Add(comp.Exists ? InstallationInfoHelper.FormatSize(comp.SizeBytes) : "-");
                item.SubItems.Add(comp.Exists ? comp.FileCount.ToString() : "-");

                if (!comp.Exists)
                {
                    item.ForeColor = Color.Red;
                }
                else
                {
                    item.ForeColor = Color.Green;
                }

                listComponents.Items.Add(item);
            }

            // Registry
            lblProgramsValue.Text = info.ProgramsAndFeaturesRegistered ? "Registered" : "Not Registered";
            lblProgramsValue.ForeColor = info.ProgramsAndFeaturesRegistered ? Color.Green : Color.Gray;
            lblRegVersionValue.Text = info.RegisteredVersion ?? "N/A";
            // An eight-character value is split into 4-2-2 groups, so "ABCDEFGH" becomes
            // "ABCD-EF-GH". Any other length is shown unchanged, or as "N/A" when null.
            if (!string.IsNullOrEmpty(info.RegisteredInstallDate) && info.RegisteredInstallDate.Length == 8)
            {
                try
                {
                    var formatted = $"{info.RegisteredInstallDate.Substring(0, 4)}-{info.RegisteredInstallDate.Substring(4, 2)}-{info.RegisteredInstallDate.Substring(6, 2)}";
                    lblInstallDateValue.Text = formatted;
                }
                catch
                {
                    lblInstallDateValue.Text = info.RegisteredInstallDate;
                }
            }
            else
            {
                lblInstallDateValue.Text = info.RegisteredInstallDate ?? "N/A";
            }
            lblInstallPathValue.Text = info.InstallPathKeyExists ? "Set" : "Not Set";
            lblInstallPathValue.ForeColor = info.InstallPathKeyExists ? Color.Green : Color.Gray;
            lblRegInstallPathValue.Text = info.RegisteredInstallPath ?? "N/A";
        }

        /// <summary>
        /// Compares in lower case, so "Started" and "started" both give green. For example,
        /// "Stopped" lowers to "stopped" and gives orange. Unlisted text starting with "Error" in
        /// any case gives red, other text gives black, and null or empty gives gray.
        /// </summary>
        private Color GetStatusColor(string status)
        {
            if (string.IsNullOrEmpty(status))
            {
                return Color.Gray;
            }

            return status.ToLower() switch
            {
                "started" => Color.Green,
                "running" => Color.Green,
                "stopped" => Color.Orange,
                "not found" => Color.Red,
                _ => status.StartsWith("Error", StringComparison.OrdinalIgnoreCase) ? Color.Red : Color.Black
            };
        }

        private Color GetServiceStatusColor(string status)
        {
            if (string.IsNullOrEmpty(status))
            {
                return Color.Gray;
            }

            // Pending transitions count as orange like "stopped", and "not installed" gives red.
            // The Error-prefix, black and gray rules are the same as in GetStatusColor.
            return status.ToLower() switch
            {
                "running" => Color.Green,
                "stopped" => Color.Orange,
                "startpending" => Color.Orange,
                "stoppending" => Color.Orange,
                "not installed" => Color.Red,
                _ => status.StartsWith("Error", StringComparison.OrdinalIgnoreCase) ? Color.Red : Color.Black
            };
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void BtnRefresh_Click(object sender, EventArgs e)
        {
            // Runs the same query and fill as the constructor. The logo and the version are not
            // reloaded.
            LoadInstallationInfo();
        }

        /// <summary>
        /// Disposes of resources used by the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only managed components are released, and only when called from Dispose rather than
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout by hand in absolute pixels. The tab control ends at y=530 (70+460), so
        /// the buttons at y=540 sit just below it inside the 580-pixel client area. The
        /// "&amp;&amp;" in the Programs caption shows as a single ampersand, because a label
        /// otherwise treats "&amp;" as a mnemonic marker. The five list columns are added in the
        /// order PopulateUI fills the sub-items.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Text = "cyraNex Enterprise - Installation Info";
            this.ClientSize = new Size(720, 580);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.BackColor = Color.White;

            // Logo
            this.pictureLogo = new PictureBox();
            this.pictureLogo.Location = new Point(20, 12);
            this.pictureLogo.Size = new Size(150, 50);
            this.pictureLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.Controls.Add(this.pictureLogo);

            // Title
            this.lblTitle = new Label();
            this.lblTitle.Text = "Installation Information";
            this.lblTitle.Font = new Font("Segoe UI", 16F, FontStyle.Bold);
            this.lblTitle.ForeColor = Color.FromArgb(51, 51, 51);
            this.lblTitle.Location = new Point(180, 20);
            this.lblTitle.AutoSize = true;
            this.Controls.Add(this.lblTitle);

            // Overall status
            this.lblOverallStatus = new Label();
            this.lblOverallStatus.Text = "Status: Checking...";
            this.lblOverallStatus.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
            this.lblOverallStatus.Location = new Point(480, 25);
            this.lblOverallStatus.AutoSize = true;
            this.Controls.Add(this.lblOverallStatus);

            // Tab control
            this.tabControl = new TabControl();
            this.tabControl.Location = new Point(20, 70);
            this.tabControl.Size = new Size(680, 460);
            this.tabControl.Font = new Font("Segoe UI", 9F, FontStyle.Regular);
            this.Controls.Add(this.tabControl);

            // === Overview Tab ===
            this.tabOverview = new TabPage();
            this.tabOverview.Text = "Overview";
            this.tabOverview.BackColor = Color.White;
            this.tabControl.TabPages.Add(this.tabOverview);

            // === Components Tab ===
            this.tabComponents = new TabPage();
            this.tabComponents.Text = "Installed Components";
            this.tabComponents.BackColor = Color.White;
            this.tabControl.TabPages.Add(this.tabComponents);

            // IIS Group
            this.groupIIS = new GroupBox();
            this.groupIIS.Text = "IIS Website";
            this.groupIIS.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.groupIIS.Location = new Point(10, 10);
            this.groupIIS.Size = new Size(650, 120);
            this.tabOverview.Controls.Add(this.groupIIS);

            this.lblIISSite = new Label();
            this.lblIISSite.Text = "Site:";
            this.lblIISSite.Font = new Font("Segoe UI", 9F);
            this.lblIISSite.Location = new Point(15, 25);
            this.lblIISSite.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISSite);

            this.lblIISSiteValue = new Label();
            this.lblIISSiteValue.Text = "...";
            this.lblIISSiteValue.Font = new Font("Segoe UI", 9F);
            this.lblIISSiteValue.Location = new Point(120, 25);
            this.lblIISSiteValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISSiteValue);

            this.lblIISStatus = new Label();
            this.lblIISStatus.Text = "Status:";
            this.lblIISStatus.Font = new Font("Segoe UI", 9F);
            this.lblIISStatus.Location = new Point(350, 25);
            this.lblIISStatus.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISStatus);

            this.lblIISStatusValue = new Label();
            this.lblIISStatusValue.Text = "...";
            this.lblIISStatusValue.Font = new Font("Segoe UI", 9F);
            this.lblIISStatusValue.Location = new Point(450, 25);
            this.lblIISStatusValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISStatusValue);

            this.lblIISPath = new Label();
            this.lblIISPath.Text = "Physical Path:";
            this.lblIISPath.Font = new Font("Segoe UI", 9F);
            this.lblIISPath.Location = new Point(15, 50);
            this.lblIISPath.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISPath);

            this.lblIISPathValue = new Label();
            this.lblIISPathValue.Text = "...";
            this.lblIISPathValue.Font = new Font("Segoe UI", 9F);
            this.lblIISPathValue.Location = new Point(120, 50);
            this.lblIISPathValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblIISPathValue);

            this.lblAppPool = new Label();
            this.lblAppPool.Text = "App Pool:";
            this.lblAppPool.Font = new Font("Segoe UI", 9F);
            this.lblAppPool.Location = new Point(15, 75);
            this.lblAppPool.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblAppPool);

            this.lblAppPoolValue = new Label();
            this.lblAppPoolValue.Text = "...";
            this.lblAppPoolValue.Font = new Font("Segoe UI", 9F);
            this.lblAppPoolValue.Location = new Point(120, 75);
            this.lblAppPoolValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblAppPoolValue);

            this.lblAppPoolStatus = new Label();
            this.lblAppPoolStatus.Text = "Pool Status:";
            this.lblAppPoolStatus.Font = new Font("Segoe UI", 9F);
            this.lblAppPoolStatus.Location = new Point(350, 75);
            this.lblAppPoolStatus.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblAppPoolStatus);

            this.lblAppPoolStatusValue = new Label();
            this.lblAppPoolStatusValue.Text = "...";
            this.lblAppPoolStatusValue.Font = new Font("Segoe UI", 9F);
            this.lblAppPoolStatusValue.Location = new Point(450, 75);
            this.lblAppPoolStatusValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblAppPoolStatusValue);

            this.lblBindings = new Label();
            this.lblBindings.Text = "Bindings:";
            this.lblBindings.Font = new Font("Segoe UI", 9F);
            this.lblBindings.Location = new Point(15, 95);
            this.lblBindings.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblBindings);

            this.lblBindingsValue = new Label();
            this.lblBindingsValue.Text = "...";
            this.lblBindingsValue.Font = new Font("Segoe UI", 9F);
            this.lblBindingsValue.Location = new Point(120, 95);
            this.lblBindingsValue.AutoSize = true;
            this.groupIIS.Controls.Add(this.lblBindingsValue);

            // Service Group
            this.groupService = new GroupBox();
            this.groupService.Text = "Windows Service";
            this.groupService.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.groupService.Location = new Point(10, 140);
            this.groupService.Size = new Size(650, 95);
            this.tabOverview.Controls.Add(this.groupService);

            this.lblServiceName = new Label();
            this.lblServiceName.Text = "Service:";
            this.lblServiceName.Font = new Font("Segoe UI", 9F);
            this.lblServiceName.Location = new Point(15, 25);
            this.lblServiceName.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceName);

            this.lblServiceNameValue = new Label();
            this.lblServiceNameValue.Text = "...";
            this.lblServiceNameValue.Font = new Font("Segoe UI", 9F);
            this.lblServiceNameValue.Location = new Point(120, 25);
            this.lblServiceNameValue.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceNameValue);

            this.lblServiceStatus = new Label();
            this.lblServiceStatus.Text = "Status:";
            this.lblServiceStatus.Font = new Font("Segoe UI", 9F);
            this.lblServiceStatus.Location = new Point(350, 25);
            this.lblServiceStatus.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceStatus);

            this.lblServiceStatusValue = new Label();
            this.lblServiceStatusValue.Text = "...";
            this.lblServiceStatusValue.Font = new Font("Segoe UI", 9F);
            this.lblServiceStatusValue.Location = new Point(450, 25);
            this.lblServiceStatusValue.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceStatusValue);

            this.lblServicePath = new Label();
            this.lblServicePath.Text = "Executable:";
            this.lblServicePath.Font = new Font("Segoe UI", 9F);
            this.lblServicePath.Location = new Point(15, 50);
            this.lblServicePath.AutoSize = true;
            this.groupService.Controls.Add(this.lblServicePath);

            this.lblServicePathValue = new Label();
            this.lblServicePathValue.Text = "...";
            this.lblServicePathValue.Font = new Font("Segoe UI", 9F);
            this.lblServicePathValue.Location = new Point(120, 50);
            this.lblServicePathValue.Size = new Size(520, 20);
            this.groupService.Controls.Add(this.lblServicePathValue);

            this.lblServiceStartType = new Label();
            this.lblServiceStartType.Text = "Start Type:";
            this.lblServiceStartType.Font = new Font("Segoe UI", 9F);
            this.lblServiceStartType.Location = new Point(15, 70);
            this.lblServiceStartType.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceStartType);

            this.lblServiceStartTypeValue = new Label();
            this.lblServiceStartTypeValue.Text = "...";
            this.lblServiceStartTypeValue.Font = new Font("Segoe UI", 9F);
            this.lblServiceStartTypeValue.Location = new Point(120, 70);
            this.lblServiceStartTypeValue.AutoSize = true;
            this.groupService.Controls.Add(this.lblServiceStartTypeValue);

            // Registry Group
            this.groupRegistry = new GroupBox();
            this.groupRegistry.Text = "Registry & Environment";
            this.groupRegistry.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            this.groupRegistry.Location = new Point(10, 245);
            this.groupRegistry.Size = new Size(650, 170);
            this.tabOverview.Controls.Add(this.groupRegistry);

            this.lblPrograms = new Label();
            this.lblPrograms.Text = "Programs && Features:";
            this.lblPrograms.Font = new Font("Segoe UI", 9F);
            this.lblPrograms.Location = new Point(15, 30);
            this.lblPrograms.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblPrograms);

            this.lblProgramsValue = new Label();
            this.lblProgramsValue.Text = "...";
            this.lblProgramsValue.Font = new Font("Segoe UI", 9F);
            this.lblProgramsValue.Location = new Point(170, 30);
            this.lblProgramsValue.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblProgramsValue);

            this.lblRegVersion = new Label();
            this.lblRegVersion.Text = "Registered Version:";
            this.lblRegVersion.Font = new Font("Segoe UI", 9F);
            this.lblRegVersion.Location = new Point(15, 55);
            this.lblRegVersion.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblRegVersion);

            this.lblRegVersionValue = new Label();
            this.lblRegVersionValue.Text = "...";
            this.lblRegVersionValue.Font = new Font("Segoe UI", 9F);
            this.lblRegVersionValue.Location = new Point(170, 55);
            this.lblRegVersionValue.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblRegVersionValue);

            this.lblInstallDate = new Label();
            this.lblInstallDate.Text = "Install Date:";
            this.lblInstallDate.Font = new Font("Segoe UI", 9F);
            this.lblInstallDate.Location = new Point(350, 55);
            this.lblInstallDate.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblInstallDate);

            this.lblInstallDateValue = new Label();
            this.lblInstallDateValue.Text = "...";
            this.lblInstallDateValue.Font = new Font("Segoe UI", 9F);
            this.lblInstallDateValue.Location = new Point(450, 55);
            this.lblInstallDateValue.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblInstallDateValue);

            this.lblInstallPath = new Label();
            this.lblInstallPath.Text = "Registry Path Key:";
            this.lblInstallPath.Font = new Font("Segoe UI", 9F);
            this.lblInstallPath.Location = new Point(15, 80);
            this.lblInstallPath.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblInstallPath);

            this.lblInstallPathValue = new Label();
            this.lblInstallPathValue.Text = "...";
            this.lblInstallPathValue.Font = new Font("Segoe UI", 9F);
            this.lblInstallPathValue.Location = new Point(170, 80);
            this.lblInstallPathValue.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblInstallPathValue);

            this.lblRegInstallPath = new Label();
            this.lblRegInstallPath.Text = "Registered Path:";
            this.lblRegInstallPath.Font = new Font("Segoe UI", 9F);
            this.lblRegInstallPath.Location = new Point(15, 105);
            this.lblRegInstallPath.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblRegInstallPath);

            this.lblRegInstallPathValue = new Label();
            this.lblRegInstallPathValue.Text = "...";
            this.lblRegInstallPathValue.Font = new Font("Segoe UI", 9F);
            this.lblRegInstallPathValue.Location = new Point(170, 105);
            this.lblRegInstallPathValue.AutoSize = true;
            this.groupRegistry.Controls.Add(this.lblRegInstallPathValue);

            // === Components Tab ListView ===
            this.listComponents = new ListView();
            this.listComponents.View = View.Details;
            this.listComponents.FullRowSelect = true;
            this.listComponents.GridLines = true;
            this.listComponents.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.listComponents.Font = new Font("Segoe UI", 9F);
            this.listComponents.Location = new Point(10, 10);
            this.listComponents.Size = new Size(650, 410);
            this.listComponents.Columns.Add("Component", 120);
            this.listComponents.Columns.Add("Status", 70);
            this.listComponents.Columns.Add("Path", 300);
            this.listComponents.Columns.Add("Size", 80);
            this.listComponents.Columns.Add("Files", 70);
            this.tabComponents.Controls.Add(this.listComponents);

            // Buttons
            this.btnClose = new Button();
            this.btnClose.Text = "Close";
            this.btnClose.Font = new Font("Segoe UI", 9F);
            this.btnClose.Location = new Point(600, 540);
            this.btnClose.Size = new Size(100, 30);
            this.btnClose.Click += new EventHandler(this.BtnClose_Click);
            this.Controls.Add(this.btnClose);

            this.btnRefresh = new Button();
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.Font = new Font("Segoe UI", 9F);
            this.btnRefresh.Location = new Point(490, 540);
            this.btnRefresh.Size = new Size(100, 30);
            this.btnRefresh.Click += new EventHandler(this.BtnRefresh_Click);
            this.Controls.Add(this.btnRefresh);

            // Version label
            this.lblVersion = new Label();
            this.lblVersion.Text = "dorroNix";
            this.lblVersion.Font = new Font("Segoe UI", 8F);
            this.lblVersion.ForeColor = Color.Gray;
            this.lblVersion.Location = new Point(20, 547);
            this.lblVersion.AutoSize = true;
            this.Controls.Add(this.lblVersion);
        }
    }
}
