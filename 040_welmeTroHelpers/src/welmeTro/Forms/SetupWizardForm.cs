/*
 * Drives a Windows Forms setup that switches between four panels: welcome (1), working (2), result
 * (3) and uninstalling (4). The panel is chosen by _currentScreen and redrawn by UpdateUI after
 * every change. When the form is first shown, OnShown reads any existing installation, the sign-in
 * choices, the Chrome check and the available version. It then either opens the uninstall
 * confirmation or shows the welcome panel, and starts an update at once when asked. Install and
 * uninstall work runs through Task.Run, with Progress callbacks copying status back onto the UI
 * thread. The _busy flag is set only while that work runs; it turns Cancel into a cancel request
 * and, during an uninstall, blocks closing the window.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using valdetor.SuperLogging;
using welmeTro.Helpers;
using welmeTro.UI;

namespace welmeTro.Forms;

/// <summary>
/// The Task Mining Agent setup: install, update, repair or uninstall in one window.
///
/// The work runs on a background thread and the screen copies its progress through IProgress, so the
/// install window never freezes.
/// </summary>
public class SetupWizardForm : Form
{
    private const string Title = "valdetor Task Mining Agent Setup";

    /// <summary>
    /// The requested entry mode; OnShown and ConfirmAndUninstall compare it against Uninstall and
    /// Update.
    /// </summary>
    private readonly WizardStart _start;
    private readonly VersionChecker _source;

    /// <summary>
    /// The installation found on the machine, or null when there is none. A non-null value makes
    /// the wizard an update or repair, and a successful uninstall clears it.
    /// </summary>
    private InstallationInfo _existing;
    /// <summary>
    /// Null until the version source answers, and reset to null if startup fails, which keeps
    /// Install disabled through CanInstall.
    /// </summary>
    private string _availableVersion;
    private bool _isUninstall;
    /// <summary>
    /// True only from the start to the end of an install or uninstall run; btnCancel_Click and
    /// OnFormClosing read it.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Result of the last Chrome check. While it is null, CanInstall is false and the prerequisites
    /// panel stays hidden.
    /// </summary>
    private PrerequisiteResult _chrome;
    /// <summary>
    /// Exists only while an install runs: StartInstall creates it, then disposes and nulls it in
    /// its finally block.
    /// </summary>
    private CancellationTokenSource _cancellation;

    private IContainer components;
    private Panel panelHeader;
    private Panel panelContent;
    private Panel panelFooter;
    private PictureBox picLogo;
    private Label lblHeaderTitle;
    private Panel panelScreen1;
    private Panel panelScreen2;
    private Panel panelScreen3;
    private Panel panelScreen4;
    private Label lblWelcomeTitle;
    private Label lblWelcomeSubtext;
    private Panel panelPrerequisites;
    private Label lblPrereqTitle;
    private Label lblPrereqStatus;
    private Button btnFixPrerequisites;
    private Button btnRecheckPrerequisites;
    private CheckBox chkStartAtSignIn;
    private CheckBox chkRecordAtSignIn;
    private Label lblInstallPath;
    private Label lblOfflineMode;
    private Label lblInstallingTitle;
    private ProgressBar progressBar;
    private Label lblProgressPercent;
    private Label lblProgressStatus;
    private Panel panelSuccessIcon;
    private Label lblCompleteTitle;
    private Label lblCompleteSubtext;
    private Label lblNotes;
    private Label lblUninstallingTitle;
    private ProgressBar progressBarUninstall;
    private Label lblUninstallProgressPercent;
    private Label lblUninstallProgressStatus;
    private Button btnUninstall;
    private Button btnNext;
    private Button btnCancel;

    /// <summary>
    /// Values 1 to 4 select panelScreen1 through panelScreen4.
    /// </summary>
    private int _currentScreen = 1;
    /// <summary>
    /// Replaced by the existing installation's layout when one is found, so updates and repairs
    /// write to the same place.
    /// </summary>
    private AgentInstallLayout _layout = AgentInstallLayout.Default;

    public SetupWizardForm(WizardStart start, VersionChecker source)
    {
        // Only the version source is null-checked; start is an enum value.
        ArgumentNullException.ThrowIfNull(source);

        _start = start;
        _source = source;

        InitializeComponent();
        LoadBranding();

        // Detection and the version lookup wait for Shown, so the window is on screen before the
        // async work begins.
        Shown += OnShown;
    }

    /// <summary>True when the install, update or uninstall did not finish.</summary>
    public bool Failed { get; private set; }

    private bool IsUpdateMode => _existing != null;

    private bool CanInstall => _chrome is { IsMet: true } && _availableVersion != null;

    private bool HasNewVersion
    {
        get
        {
            if (IsUpdateMode && _availableVersion != null)
            {
                return VersionChecker.IsNewer(_availableVersion, _existing?.Version ?? "0.0.0.0");
            }

            return false;
        }
    }

    #region Initialization

    private void LoadBranding()
    {
        // The setup's own icon in the title bar and on the taskbar.
        this.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        // The logo ships inside the setup.
        using var stream = typeof(SetupWizardForm).Assembly.GetManifestResourceStream("welmeTro.Logo.png")
                           ?? throw new InvalidOperationException("The setup has no embedded logo; it was built wrongly.");
        using var image = Image.FromStream(stream);
        // The image is copied into a new Bitmap because an image read from a stream needs that
        // stream kept open, and both the stream and the first image are disposed when this method
        // returns.
        picLogo.Image = new Bitmap(image);
    }

    /// <summary>
    /// This is async void because it is an event handler; every failure is caught here, since
    /// nothing awaits it.
    /// </summary>
    private async void OnShown(object sender, EventArgs e)
    {
        try
        {
            // Where the agent is already installed decides where this install puts its files, so ask the
            // machine before drawing anything.
            _existing = InstallationDetector.Detect();
            if (_existing != null)
            {
                _layout = _existing.Layout;
            }

            // When nothing is installed, the default choices fill the checkboxes.
            var detected = _existing?.Choices ?? InstallChoices.Default;
            chkStartAtSignIn.Checked = detected.StartAtSignIn;
            chkRecordAtSignIn.Checked = detected.RecordAtSignIn;

            // The check runs before the uninstall branch, so _chrome is set on every path.
            _chrome = PrerequisitesChecker.CheckChrome();

            // Uninstall mode skips the version lookup and goes straight to the confirmation.
            if (_start == WizardStart.Uninstall)
            {
                ConfirmAndUninstall();
                return;
            }

            _availableVersion = await _source.GetAvailableVersionAsync();

            UpdateUI();

            // An update start only installs by itself when Chrome is present and a version is
            // known; otherwise the welcome panel waits for the user.
            if (_start == WizardStart.Update && CanInstall)
            {
                StartInstall();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Setup initialization failed");

            // Clearing the version disables the Next button before the error box appears.
            _availableVersion = null;
            UpdateUI();

            ShowError("The setup could not start", ex);
        }
    }

    #endregion

    #region UI

    private void UpdateUI()
    {
        // Layout is suspended so all panel visibility changes apply together.
        SuspendLayout();

        panelScreen1.Visible = _currentScreen == 1;
        panelScreen2.Visible = _currentScreen == 2;
        panelScreen3.Visible = _currentScreen == 3;
        panelScreen4.Visible = _currentScreen == 4;

        // Screens 2 and 4 need no refresh here; StartInstall and StartUninstall set their text
        // before calling UpdateUI.
        switch (_currentScreen)
        {
            case 1: UpdateWelcomeScreen(); break;
            case 3: UpdateCompleteScreen(); break;
        }

        UpdateNavigationButtons();

        ResumeLayout();
    }

    private void UpdateWelcomeScreen()
    {
        lblOfflineMode.Visible = _source.IsOffline;

        var available = _availableVersion ?? "unknown";

        if (!IsUpdateMode)
        {
            lblWelcomeTitle.Text = "Install the Task Mining Agent";
            lblWelcomeSubtext.Text = _source.IsOffline
                ? $"Installing from the local package (version {available})"
                : $"Version {available}, for this Windows user only";
        }
        else if (HasNewVersion)
        {
            lblWelcomeTitle.Text = "Update the Task Mining Agent";
            lblWelcomeSubtext.Text = $"Update from {_existing?.Version} to {available}";
        }
        else
        {
            lblWelcomeTitle.Text = "valdetor Task Mining Agent";
            lblWelcomeSubtext.Text = $"Version {_existing?.Version} is installed and current";
        }

        lblInstallPath.Text = $"Install location: {_layout.InstallRoot}";

        // The second sign-in question only matters when the first one is on.
        chkRecordAtSignIn.Enabled = chkStartAtSignIn.Checked;

        // False when _chrome is null, so the panel stays hidden until a check has run.
        var chromeMissing = _chrome is { IsMet: false };
        panelPrerequisites.Visible = chromeMissing;
        if (chromeMissing && _chrome != null)
        {
            lblPrereqStatus.Text = _chrome.Fix;
        }
    }

    private void UpdateCompleteScreen()
    {
        // Failed and the result texts are set before _currentScreen becomes 3, so this reads their
        // final values.
        panelSuccessIcon.Visible = !Failed;

        lblCompleteTitle.ForeColor = Failed ? InstallerColors.Error : InstallerColors.Success;
    }

    private void UpdateNavigationButtons()
    {
        // Removing the agent is only offered when it is installed.
        btnUninstall.Visible = _currentScreen == 1 && IsUpdateMode;

        switch (_currentScreen)
        {
            case 1:
                btnNext.Visible = true;
                // Next stays disabled until Chrome is found and an available version is known.
                btnNext.Enabled = CanInstall;
                // For example, with nothing installed the text is "Install Now"; with 1.0
                // installed and 1.1 available it is "Update Now"; with a current version installed
                // it is "Repair".
                btnNext.Text = !IsUpdateMode ? "Install Now" : HasNewVersion ? "Update Now" : "Repair";
                btnCancel.Text = "Cancel";
                btnCancel.Visible = true;
                break;

            // Only Cancel remains during an install; while _busy, btnCancel_Click turns it into a
            // cancellation request.
            case 2:
                btnNext.Visible = false;
                btnCancel.Visible = true;
                break;

            case 3:
                btnNext.Visible = true;
                btnNext.Enabled = true;
                btnNext.Text = "Finish";
                btnCancel.Visible = false;
                break;

            // No buttons are shown during an uninstall, and OnFormClosing also refuses to close.
            case 4:
                btnNext.Visible = false;
                btnCancel.Visible = false;
                break;
        }
    }

    private void btnNext_Click(object sender, EventArgs e)
    {
        // On the result screen Next reads Finish and closes; on the welcome screen it starts the
        // install.
        if (_currentScreen == 3)
        {
            Close();
            return;
        }

        StartInstall();
    }

    #endregion

    #region The installation itself

    private async void StartInstall()
    {
        // The UI switches to screen 2 before the token and _busy exist.
        _currentScreen = 2;
        // The title follows the same rule as the Next button text.
        lblInstallingTitle.Text = !IsUpdateMode ? "Installing..." : HasNewVersion ? "Updating..." : "Repairing...";
        progressBar.Value = 0;
        lblProgressPercent.Text = "0%";
        UpdateUI();

        _cancellation = new CancellationTokenSource();
        _busy = true;

        try
        {
            // Record-at-sign-in is passed as true only when start-at-sign-in is also on.
            var choices = new InstallChoices(chkStartAtSignIn.Checked, chkStartAtSignIn.Checked && chkRecordAtSignIn.Checked);

            var request = new InstallRequest(_layout, choices, _source, IsUpdateMode);

            // The install runs off the UI thread; these copy its progress back without blocking it.
            var status = new Progress<string>(msg => { lblProgressStatus.Text = msg; });
            // Progress objects created here on the UI thread post their callbacks back to it, so
            // the worker never touches controls directly.
            var percent = new Progress<int>(p => SetProgress(progressBar, lblProgressPercent, p));

            // Cancelling the token ends the run with OperationCanceledException, which is caught
            // below and leads back to the welcome screen.
            var outcome = await Task.Run(() => InstallHelper.InstallAsync(request, status, percent, _cancellation.Token));

            Failed = false;
            // _existing is not refreshed after the install, so the same mode that chose the
            // starting title also chooses this one.
            lblCompleteTitle.Text = !IsUpdateMode ? "Installation Complete!" : HasNewVersion ? "Update Complete!" : "Repair Complete!";
            lblCompleteSubtext.Text = $"Version {outcome.Version} is installed and running in the notification area.";
            // Notes are joined with blank lines, behind one fixed first line; on an update with
            // notes A and B, the text is the kept-settings line, A and B, each separated by a
            // blank line.
            lblNotes.Text = string.Join(Environment.NewLine + Environment.NewLine,
                outcome.Notes.Prepend(IsUpdateMode
                    ? "Your settings and recordings were kept."
                    : "The Chrome extension guide has opened in your browser. Follow it once to record Chrome as well."));
            _currentScreen = 3;
        }
        catch (OperationCanceledException)
        {
            Log.Information("Install cancelled by the user");

            // A cancellation returns to the welcome screen and leaves Failed unchanged.
            _currentScreen = 1;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Install failed");

            // A failure goes back to screen 1 rather than the result screen.
            Failed = true;

            ShowError("The installation failed", ex);
            _currentScreen = 1;

            // Chrome may only just have been installed - check again before standing in the way.
            _chrome = PrerequisitesChecker.CheckChrome();
        }
        finally
        {
            _busy = false;
            // Nulling the source makes a later Cancel click's null-conditional call do nothing,
            // and _busy being false sends Cancel to Close instead.
            _cancellation.Dispose();
            _cancellation = null;
        }

        // Runs after every outcome to show whichever screen was chosen above.
        UpdateUI();
    }

    #endregion

    #region Uninstall

    /// <summary>
    /// The button is only visible on screen 1 in update mode.
    /// </summary>
    private void btnUninstall_Click(object sender, EventArgs e)
    {
        try
        {
            ConfirmAndUninstall();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Uninstall failed to start");

            ShowError("The uninstall failed", ex);
        }
    }

    private void ConfirmAndUninstall()
    {
        // Reached in uninstall mode even when detection found nothing.
        if (_existing == null)
        {
            MessageBox.Show("The valdetor Task Mining Agent is not installed for this user.", Title,
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
            return;
        }

        // The process path decides whether this process is the installed copy.
        var selfPath = Environment.ProcessPath
                       ?? throw new InvalidOperationException("The setup cannot tell its own path.");

        // The installed copy cannot delete itself, so when this process is that copy the uninstall is
        // relaunched from a temp copy.
        var relaunch = SelfRelocation.WizardUninstallArguments(_existing.Layout, selfPath);
        // A non-null result means this instance hands over to the temp copy and closes.
        if (relaunch != null)
        {
            SelfRelocation.RelaunchFromTemp(relaunch);
            Close();
            return;
        }

        var answer = MessageBox.Show(
            $"Remove the valdetor Task Mining Agent?{Environment.NewLine}{Environment.NewLine}" +
            $"A recording that is running is stopped and saved first.{Environment.NewLine}{Environment.NewLine}" +
            $"{UninstallHelper.KeptMessage}",
            "Uninstall", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

        if (answer != DialogResult.OK)
        {
            // Uninstall mode is a dialog in its own right - cancelling it means closing, not going back
            // to the page that was never meant to be seen.
            if (_start == WizardStart.Uninstall)
            {
                Close();
            }

            return;
        }

        StartUninstall();
    }

    /// <summary>
    /// Screen 4 is shown before the work starts.
    /// </summary>
    private async void StartUninstall()
    {
        _isUninstall = true;
        _currentScreen = 4;
        UpdateUI();

        _busy = true;

        try
        {
            var status = new Progress<string>(msg => { lblUninstallProgressStatus.Text = msg; });

            // The layout is copied to a local, so the worker uses the value from the moment the
            // run started.
            var layout = _layout;
            var notes = await Task.Run(() => UninstallHelper.UninstallAsync(layout, status));

            Failed = false;
            lblCompleteTitle.Text = "Uninstall Complete!";
            lblCompleteSubtext.Text = "The valdetor Task Mining Agent has been removed.";
            lblNotes.Text = string.Join(Environment.NewLine + Environment.NewLine, notes.Prepend(UninstallHelper.KeptMessage));
            // Clearing _existing turns IsUpdateMode off for the screens that follow.
            _existing = null;

            _currentScreen = 3;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Uninstall failed");

            Failed = true;
            ShowError("The uninstall failed", ex);
            _currentScreen = 1;
            // The machine is read again, because a partial removal may have changed what is
            // installed; the result decides whether Uninstall is still offered.
            _existing = InstallationDetector.Detect();
        }
        finally
        {
            _busy = false;
        }

        UpdateUI();
    }

    #endregion

    #region Prerequisites

    /// <summary>
    /// Outside a run, Cancel simply closes the form; during a run it asks first.
    /// </summary>
    private void btnCancel_Click(object sender, EventArgs e)
    {
        if (_busy)
        {
            var decision = MessageBox.Show(
                "Cancel the download? Nothing is changed until the download has finished.",
                "Cancel", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (decision == DialogResult.Yes)
            {
                _cancellation?.Cancel();
            }

            return;
        }

        Close();
    }

    /// <summary>
    /// Unchecking start also clears record, so a disabled but checked box cannot be kept.
    /// </summary>
    private void chkStartAtSignIn_CheckedChanged(object sender, EventArgs e)
    {
        chkRecordAtSignIn.Enabled = chkStartAtSignIn.Checked;

        if (!chkStartAtSignIn.Checked)
        {
            chkRecordAtSignIn.Checked = false;
        }
    }

    private void btnFixPrerequisites_Click(object sender, EventArgs e)
    {
        try
        {
            // UseShellExecute lets the shell open the address in the default browser. The returned
            // Process may be null, and it is disposed at once.
            using (Process.Start(new ProcessStartInfo("https://www.google.com/chrome/") { UseShellExecute = true }))
            {
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Opening the Chrome download page failed");

            ShowError("The Chrome download page could not be opened", ex);
        }
    }

    private void btnRecheckPrerequisites_Click(object sender, EventArgs e)
    {
        try
        {
            // A fresh check plus a redraw can hide the panel and enable Next once Chrome is
            // present.
            _chrome = PrerequisitesChecker.CheckChrome();
            UpdateUI();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Chrome recheck failed");

            ShowError("Chrome could not be checked", ex);
        }
    }

    #endregion

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // Closing mid-uninstall would leave the agent half removed.
        if (_busy && _isUninstall)
        {
            e.Cancel = true;
            return;
        }

        base.OnFormClosing(e);
    }

    #region Helpers

    private static void SetProgress(ProgressBar bar, Label label, int percent)
    {
        // Values are clamped because ProgressBar.Value throws outside its range; with the default
        // 0 to 100, 120 shows as 100 and -5 as 0.
        var value = Math.Clamp(percent, 0, 100);

        bar.Value = value;
        label.Text = $"{value}%";
    }

    private static void ShowError(string what, Exception ex)
    {
        // Only the exception message is shown; callers log the full exception first.
        MessageBox.Show($"{what}:{Environment.NewLine}{Environment.NewLine}{ex.Message}", Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    private void panelSuccessIcon_Paint(object sender, PaintEventArgs e)
    {
        if (sender is not Panel panel)
        {
            return;
        }

        var graphics = e.Graphics;
        graphics.SmoothingMode = SmoothingMode.AntiAlias;

        // The circle fits the smaller side and is centred; an 80 by 80 panel gives diameter 80 at
        // (0,0).
        var diameter = Math.Min(panel.Width, panel.Height);
        var x = (panel.Width - diameter) / 2;
        var y = (panel.Height - diameter) / 2;

        using var brush = new SolidBrush(InstallerColors.Success);
        graphics.FillEllipse(brush, x, y, diameter, diameter);

        // A check mark - lines through three points rather than a glyph that may or may not be in the font
        using var pen = new Pen(Color.White, 5) { StartCap = LineCap.Round, EndCap = LineCap.Round };

        var centerX = x + diameter / 2;
        var centerY = y + diameter / 2;
        // Worked through for diameter 80: the centre is (40,40) and size is 20, so the integer
        // points are (20,40), (34,53) and (60,30).
        var size = diameter / 4;

        graphics.DrawLines(pen,
        [
            new Point(centerX - size, centerY),
            new Point(centerX - size / 3, centerY + size * 2 / 3),
            new Point(centerX + size, centerY - size / 2)
        ]);
    }

    #endregion

    protected override void Dispose(bool disposing)
    {
        // The components container is disposed when present; the base form then disposes its child
        // controls.
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    #region Layout

    /// <summary>
    /// Builds the control tree: a header docked on top, a content panel holding four screens
    /// stacked at the same origin, and a footer. Only the visibility set by UpdateUI decides which
    /// screen is seen.
    /// </summary>
    private void InitializeComponent()
    {
        panelHeader = new Panel();
        panelContent = new Panel();
        panelFooter = new Panel();
        picLogo = new PictureBox();
        lblHeaderTitle = new Label();
        panelScreen1 = new Panel();
        panelScreen2 = new Panel();
        panelScreen3 = new Panel();
        panelScreen4 = new Panel();
        lblWelcomeTitle = new Label();
        lblWelcomeSubtext = new Label();
        panelPrerequisites = new Panel();
        lblPrereqTitle = new Label();
        lblPrereqStatus = new Label();
        btnFixPrerequisites = new Button();
        btnRecheckPrerequisites = new Button();
        chkStartAtSignIn = new CheckBox();
        chkRecordAtSignIn = new CheckBox();
        lblInstallPath = new Label();
        lblInstallingTitle = new Label();
        progressBar = new ProgressBar();
        lblProgressPercent = new Label();
        lblProgressStatus = new Label();
        panelSuccessIcon = new Panel();
        lblCompleteTitle = new Label();
        lblCompleteSubtext = new Label();
        lblNotes = new Label();
        lblUninstallingTitle = new Label();
        progressBarUninstall = new ProgressBar();
        lblUninstallProgressPercent = new Label();
        lblUninstallProgressStatus = new Label();
        btnUninstall = new Button();
        btnNext = new Button();
        btnCancel = new Button();

        ((ISupportInitialize)picLogo).BeginInit();
        SuspendLayout();

        AutoScaleDimensions = new SizeF(7f, 15f);
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new Size(700, 520);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        MinimizeBox = true;
        Name = "SetupWizardForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = Title;
        BackColor = InstallerColors.Background;

        // Header
        panelHeader.BackColor = InstallerColors.HeaderBackground;
        panelHeader.Dock = DockStyle.Top;
        panelHeader.Height = 80;
        panelHeader.Name = "panelHeader";

        picLogo.Location = new Point(20, 15);
        picLogo.Size = new Size(150, 50);
        picLogo.SizeMode = PictureBoxSizeMode.Zoom;
        picLogo.Name = "picLogo";
        picLogo.BackColor = Color.Transparent;

        lblHeaderTitle.AutoSize = true;
        lblHeaderTitle.Font = InstallerFonts.Title;
        lblHeaderTitle.ForeColor = InstallerColors.TextLight;
        lblHeaderTitle.Location = new Point(185, 30);
        lblHeaderTitle.Name = "lblHeaderTitle";
        lblHeaderTitle.Text = "Task Mining Agent Setup";

        panelHeader.Controls.Add(picLogo);
        panelHeader.Controls.Add(lblHeaderTitle);

        // Content
        panelContent.Location = new Point(0, 80);
        panelContent.Size = new Size(700, 380);
        panelContent.Name = "panelContent";
        panelContent.BackColor = InstallerColors.Background;

        // Screen 1: welcome
        panelScreen1.Location = new Point(0, 0);
        panelScreen1.Size = new Size(700, 380);
        panelScreen1.Name = "panelScreen1";
        panelScreen1.BackColor = InstallerColors.Background;

        lblWelcomeTitle.AutoSize = true;
        lblWelcomeTitle.Font = InstallerFonts.Hero;
        lblWelcomeTitle.ForeColor = InstallerColors.TextPrimary;
        lblWelcomeTitle.Location = new Point(40, 40);
        lblWelcomeTitle.Name = "lblWelcomeTitle";
        lblWelcomeTitle.Text = "Install the Task Mining Agent";

        lblWelcomeSubtext.AutoSize = true;
        lblWelcomeSubtext.Font = InstallerFonts.Subheading;
        lblWelcomeSubtext.ForeColor = InstallerColors.TextSecondary;
        lblWelcomeSubtext.Location = new Point(42, 88);
        lblWelcomeSubtext.Name = "lblWelcomeSubtext";
        lblWelcomeSubtext.Text = "";

        lblInstallPath.AutoSize = true;
        lblInstallPath.Font = InstallerFonts.Small;
        lblInstallPath.ForeColor = InstallerColors.TextSecondary;
        lblInstallPath.Location = new Point(42, 130);
        lblInstallPath.Name = "lblInstallPath";
        lblInstallPath.Text = "Install location:";

        chkStartAtSignIn.AutoSize = true;
        chkStartAtSignIn.Font = InstallerFonts.Body;
        chkStartAtSignIn.ForeColor = InstallerColors.TextPrimary;
        chkStartAtSignIn.Location = new Point(42, 205);
        chkStartAtSignIn.Name = "chkStartAtSignIn";
        chkStartAtSignIn.Text = "Start the agent when I sign in to Windows";
        chkStartAtSignIn.CheckedChanged += chkStartAtSignIn_CheckedChanged;

        chkRecordAtSignIn.AutoSize = true;
        chkRecordAtSignIn.Font = InstallerFonts.Body;
        chkRecordAtSignIn.ForeColor = InstallerColors.TextPrimary;
        chkRecordAtSignIn.Location = new Point(62, 235);
        chkRecordAtSignIn.Name = "chkRecordAtSignIn";
        chkRecordAtSignIn.Text = "Ask for a case ID at sign-in too, then record";

        lblOfflineMode = new Label();
        lblOfflineMode.AutoSize = true;
        lblOfflineMode.Font = InstallerFonts.Small;
        lblOfflineMode.ForeColor = InstallerColors.Success;
        lblOfflineMode.Location = new Point(42, 155);
        lblOfflineMode.Name = "lblOfflineMode";
        lblOfflineMode.Text = "[OFFLINE MODE] Installing from the local package beside the setup";
        lblOfflineMode.Visible = false;

        panelPrerequisites.Location = new Point(40, 180);
        panelPrerequisites.Size = new Size(620, 180);
        panelPrerequisites.Name = "panelPrerequisites";
        panelPrerequisites.BackColor = InstallerColors.SurfaceLight;
        panelPrerequisites.Visible = false;

        lblPrereqTitle.AutoSize = true;
        lblPrereqTitle.Font = InstallerFonts.Heading;
        lblPrereqTitle.ForeColor = InstallerColors.Error;
        lblPrereqTitle.Location = new Point(15, 12);
        lblPrereqTitle.Name = "lblPrereqTitle";
        lblPrereqTitle.Text = "Google Chrome is needed";

        lblPrereqStatus.AutoSize = false;
        lblPrereqStatus.Font = InstallerFonts.Body;
        lblPrereqStatus.ForeColor = InstallerColors.TextPrimary;
        lblPrereqStatus.Location = new Point(15, 45);
        lblPrereqStatus.Size = new Size(590, 80);
        lblPrereqStatus.Name = "lblPrereqStatus";
        lblPrereqStatus.Text = "Please install the missing prerequisites to continue.";

        btnFixPrerequisites.Location = new Point(15, 135);
        btnFixPrerequisites.Size = new Size(150, 28);
        btnFixPrerequisites.Name = "btnFixPrerequisites";
        btnFixPrerequisites.Text = "Get Chrome";
        btnFixPrerequisites.FlatStyle = FlatStyle.Flat;
        btnFixPrerequisites.BackColor = InstallerColors.AccentBlue;
        btnFixPrerequisites.ForeColor = InstallerColors.TextLight;
        btnFixPrerequisites.FlatAppearance.BorderSize = 0;
        btnFixPrerequisites.Font = InstallerFonts.Button;
        btnFixPrerequisites.Cursor = Cursors.Hand;
        btnFixPrerequisites.Visible = true;
        btnFixPrerequisites.Click += btnFixPrerequisites_Click;

        btnRecheckPrerequisites.Location = new Point(175, 135);
        btnRecheckPrerequisites.Size = new Size(100, 28);
        btnRecheckPrerequisites.Name = "btnRecheckPrerequisites";
        btnRecheckPrerequisites.Text = "Recheck";
        btnRecheckPrerequisites.FlatStyle = FlatStyle.Flat;
        btnRecheckPrerequisites.BackColor = InstallerColors.Background;
        btnRecheckPrerequisites.ForeColor = InstallerColors.AccentBlue;
        btnRecheckPrerequisites.FlatAppearance.BorderColor = InstallerColors.AccentBlue;
        btnRecheckPrerequisites.FlatAppearance.BorderSize = 1;
        btnRecheckPrerequisites.Font = InstallerFonts.Button;
        btnRecheckPrerequisites.Cursor = Cursors.Hand;
        btnRecheckPrerequisites.Visible = true;
        btnRecheckPrerequisites.Click += btnRecheckPrerequisites_Click;

        panelPrerequisites.Controls.Add(lblPrereqTitle);
        panelPrerequisites.Controls.Add(lblPrereqStatus);
        panelPrerequisites.Controls.Add(btnFixPrerequisites);
        panelPrerequisites.Controls.Add(btnRecheckPrerequisites);

        panelScreen1.Controls.Add(lblWelcomeTitle);
        panelScreen1.Controls.Add(lblWelcomeSubtext);
        panelScreen1.Controls.Add(lblInstallPath);
        panelScreen1.Controls.Add(chkStartAtSignIn);
        panelScreen1.Controls.Add(chkRecordAtSignIn);
        panelScreen1.Controls.Add(lblOfflineMode);
        panelScreen1.Controls.Add(panelPrerequisites);

        // Screen 2: installing
        panelScreen2.Location = new Point(0, 0);
        panelScreen2.Size = new Size(700, 380);
        panelScreen2.Name = "panelScreen2";
        panelScreen2.BackColor = InstallerColors.Background;
        panelScreen2.Visible = false;

        lblInstallingTitle.Font = InstallerFonts.Hero;
        lblInstallingTitle.ForeColor = InstallerColors.TextPrimary;
        lblInstallingTitle.Location = new Point(20, 80);
        lblInstallingTitle.Size = new Size(660, 45);
        lblInstallingTitle.Name = "lblInstallingTitle";
        lblInstallingTitle.Text = "Installing...";
        lblInstallingTitle.TextAlign = ContentAlignment.MiddleCenter;

        progressBar.Location = new Point(80, 160);
        progressBar.Size = new Size(540, 25);
        progressBar.Name = "progressBar";
        progressBar.Style = ProgressBarStyle.Continuous;

        lblProgressPercent.Font = InstallerFonts.Title;
        lblProgressPercent.ForeColor = InstallerColors.PrimaryBlue;
        lblProgressPercent.Location = new Point(80, 195);
        lblProgressPercent.Size = new Size(540, 30);
        lblProgressPercent.Name = "lblProgressPercent";
        lblProgressPercent.Text = "0%";
        lblProgressPercent.TextAlign = ContentAlignment.MiddleCenter;

        lblProgressStatus.Font = InstallerFonts.Body;
        lblProgressStatus.ForeColor = InstallerColors.TextSecondary;
        lblProgressStatus.Location = new Point(80, 235);
        lblProgressStatus.Size = new Size(540, 25);
        lblProgressStatus.Name = "lblProgressStatus";
        lblProgressStatus.Text = "Preparing...";
        lblProgressStatus.TextAlign = ContentAlignment.MiddleCenter;

        panelScreen2.Controls.Add(lblInstallingTitle);
        panelScreen2.Controls.Add(progressBar);
        panelScreen2.Controls.Add(lblProgressPercent);
        panelScreen2.Controls.Add(lblProgressStatus);

        // Screen 3: complete
        panelScreen3.Location = new Point(0, 0);
        panelScreen3.Size = new Size(700, 380);
        panelScreen3.Name = "panelScreen3";
        panelScreen3.BackColor = InstallerColors.Background;
        panelScreen3.Visible = false;

        panelSuccessIcon.Location = new Point(310, 20);
        panelSuccessIcon.Size = new Size(80, 80);
        panelSuccessIcon.Name = "panelSuccessIcon";
        panelSuccessIcon.BackColor = Color.Transparent;
        panelSuccessIcon.Paint += panelSuccessIcon_Paint;

        lblCompleteTitle.Font = InstallerFonts.Hero;
        lblCompleteTitle.ForeColor = InstallerColors.Success;
        lblCompleteTitle.Location = new Point(40, 110);
        lblCompleteTitle.Size = new Size(620, 40);
        lblCompleteTitle.Name = "lblCompleteTitle";
        lblCompleteTitle.Text = "Installation Complete!";
        lblCompleteTitle.TextAlign = ContentAlignment.MiddleCenter;

        lblCompleteSubtext.Font = InstallerFonts.Subheading;
        lblCompleteSubtext.ForeColor = InstallerColors.TextSecondary;
        lblCompleteSubtext.Location = new Point(40, 155);
        lblCompleteSubtext.Size = new Size(620, 50);
        lblCompleteSubtext.Name = "lblCompleteSubtext";
        lblCompleteSubtext.Text = "";
        lblCompleteSubtext.TextAlign = ContentAlignment.MiddleCenter;

        lblNotes.Font = InstallerFonts.Body;
        lblNotes.ForeColor = InstallerColors.TextPrimary;
        lblNotes.Location = new Point(60, 215);
        lblNotes.Size = new Size(580, 160);
        lblNotes.Name = "lblNotes";
        lblNotes.Text = "";

        panelScreen3.Controls.Add(panelSuccessIcon);
        panelScreen3.Controls.Add(lblCompleteTitle);
        panelScreen3.Controls.Add(lblCompleteSubtext);
        panelScreen3.Controls.Add(lblNotes);

        // Screen 4: uninstalling
        panelScreen4.Location = new Point(0, 0);
        panelScreen4.Size = new Size(700, 380);
        panelScreen4.Name = "panelScreen4";
        panelScreen4.BackColor = InstallerColors.Background;
        panelScreen4.Visible = false;

        lblUninstallingTitle.Font = InstallerFonts.Hero;
        lblUninstallingTitle.ForeColor = InstallerColors.TextPrimary;
        lblUninstallingTitle.Location = new Point(20, 80);
        lblUninstallingTitle.Size = new Size(660, 45);
        lblUninstallingTitle.Name = "lblUninstallingTitle";
        lblUninstallingTitle.Text = "Uninstalling...";
        lblUninstallingTitle.TextAlign = ContentAlignment.MiddleCenter;

        progressBarUninstall.Location = new Point(80, 160);
        progressBarUninstall.Size = new Size(540, 25);
        progressBarUninstall.Name = "progressBarUninstall";
        progressBarUninstall.Style = ProgressBarStyle.Continuous;

        lblUninstallProgressPercent.Font = InstallerFonts.Title;
        lblUninstallProgressPercent.ForeColor = InstallerColors.PrimaryBlue;
        lblUninstallProgressPercent.Location = new Point(80, 195);
        lblUninstallProgressPercent.Size = new Size(540, 30);
        lblUninstallProgressPercent.Name = "lblUninstallProgressPercent";
        lblUninstallProgressPercent.Text = "0%";
        lblUninstallProgressPercent.TextAlign = ContentAlignment.MiddleCenter;

        lblUninstallProgressStatus.Font = InstallerFonts.Body;
        lblUninstallProgressStatus.ForeColor = InstallerColors.TextSecondary;
        lblUninstallProgressStatus.Location = new Point(80, 235);
        lblUninstallProgressStatus.Size = new Size(540, 25);
        lblUninstallProgressStatus.Name = "lblUninstallProgressStatus";
        lblUninstallProgressStatus.Text = "Preparing...";
        lblUninstallProgressStatus.TextAlign = ContentAlignment.MiddleCenter;

        panelScreen4.Controls.Add(lblUninstallingTitle);
        panelScreen4.Controls.Add(progressBarUninstall);
        panelScreen4.Controls.Add(lblUninstallProgressPercent);
        panelScreen4.Controls.Add(lblUninstallProgressStatus);

        panelContent.Controls.Add(panelScreen1);
        panelContent.Controls.Add(panelScreen2);
        panelContent.Controls.Add(panelScreen3);
        panelContent.Controls.Add(panelScreen4);

        // Footer
        panelFooter.Location = new Point(0, 460);
        panelFooter.Size = new Size(700, 60);
        panelFooter.Name = "panelFooter";
        panelFooter.BackColor = InstallerColors.SurfaceLight;

        btnUninstall.Location = new Point(20, 15);
        btnUninstall.Size = new Size(100, 32);
        btnUninstall.Name = "btnUninstall";
        btnUninstall.Text = "Uninstall";
        btnUninstall.FlatStyle = FlatStyle.Flat;
        btnUninstall.BackColor = InstallerColors.Background;
        btnUninstall.ForeColor = InstallerColors.Error;
        btnUninstall.FlatAppearance.BorderColor = InstallerColors.Error;
        btnUninstall.FlatAppearance.BorderSize = 1;
        btnUninstall.Font = InstallerFonts.Button;
        btnUninstall.Cursor = Cursors.Hand;
        btnUninstall.Visible = false;
        btnUninstall.Click += btnUninstall_Click;

        btnNext.Location = new Point(500, 15);
        btnNext.Size = new Size(110, 32);
        btnNext.Name = "btnNext";
        btnNext.Text = "Install Now";
        btnNext.FlatStyle = FlatStyle.Flat;
        btnNext.BackColor = InstallerColors.PrimaryBlue;
        btnNext.ForeColor = InstallerColors.TextLight;
        btnNext.FlatAppearance.BorderSize = 0;
        btnNext.Font = InstallerFonts.Button;
        btnNext.Cursor = Cursors.Hand;
        btnNext.Click += btnNext_Click;

        btnCancel.Location = new Point(620, 15);
        btnCancel.Size = new Size(70, 32);
        btnCancel.Name = "btnCancel";
        btnCancel.Text = "Cancel";
        btnCancel.FlatStyle = FlatStyle.Flat;
        btnCancel.BackColor = InstallerColors.Background;
        btnCancel.ForeColor = InstallerColors.TextSecondary;
        btnCancel.FlatAppearance.BorderColor = InstallerColors.BorderLight;
        btnCancel.FlatAppearance.BorderSize = 1;
        btnCancel.Font = InstallerFonts.Button;
        btnCancel.Cursor = Cursors.Hand;
        btnCancel.Click += btnCancel_Click;

        panelFooter.Controls.Add(btnUninstall);
        panelFooter.Controls.Add(btnNext);
        panelFooter.Controls.Add(btnCancel);

        Controls.Add(panelHeader);
        Controls.Add(panelContent);
        Controls.Add(panelFooter);

        ((ISupportInitialize)picLogo).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
