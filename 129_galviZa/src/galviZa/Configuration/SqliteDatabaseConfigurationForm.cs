/*
 * Lets the user pick a SQLite database file, create it from a bundled schema script, and write the
 * application's default settings into it. On load, the vault name is checked, the script paths are
 * derived from the executable's folder, and the static SqliteHelper is given the vault name.
 * InitializeConfigForm then takes the connection string from vault settings, or stores a default
 * one. CheckDatabaseStatus enables either Create or Update depending on whether the file, the
 * connection and the tables exist. Create runs the schema and, if tables then exist, goes straight
 * on to UpdateDatabase, which writes secrets and closes the form with OK.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using valdetor.SecretsVault;
using valdetor.Studio.WinformConfiguration;
using Microsoft.Win32;
using valdetor.SuperLogging;

namespace galviZa.Configuration
{
	/// <summary>
	/// Dialog for setting up a SQLite database; its Load and FormClosing handlers are wired in
	/// InitializeComponent.
	/// </summary>
	public class SqliteDatabaseConfigurationForm : Form
	{
		/// <summary>
		/// Set only by UpdateDatabase; FormClosing reads it to skip the exit confirmation.
		/// </summary>
		private bool _databaseHasBeenUpdated = false;
		/// <summary>
		/// Usually C:\ProgramData\valdetor\galviZa\valdetor.db.
		/// </summary>
		private readonly static string DefaultDatabasePath = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			"valdetor", "galviZa", "valdetor.db");

		private string _scriptDir;
		/// <summary>
		/// Stays null when the application directory can't be found; buttonCreateDatabase_Click
		/// checks for that before using it.
		/// </summary>
		private string _sqliteSchemaPath;

		public string ValdetorVaultName { get; set; }
		public ProductNameEnum ValdetorProductName { get; set; }
		public string SqliteConnectionString { get; set; }
		public CheckConnectionResult ConnectionStringResult { get; set; }
		/// <summary>
		/// Assigned only when CheckDatabaseStatus finds the tables present.
		/// </summary>
		public int? CurrentVersion { get; private set; }
		public int? MaxVersion { get; private set; }

		/// <summary>
		/// When true, closing before an update asks no question.
		/// </summary>
		public bool StartedManually { get; set; } = false;
		public bool LaunchDesktopAfterUpdate { get; set; } = false;

		private Button buttonBrowse;
		private TextBox textBoxDatabasePath;
		private Label label2;
		private GroupBox groupBox1;
		private TextBox textBoxOutput;
		private Panel panel1;
		private Label label6;
		private Button buttonUpdateDatabase;
		private Button buttonCreateDatabase;
		private PictureCheckBox pictureCheckBox1;

		/// <summary>
		/// The vault name is stored here and used later by the Load handler, which throws if it is
		/// blank.
		/// </summary>
		public SqliteDatabaseConfigurationForm(string valdetorVaultName, ProductNameEnum valdetorProductName)
		{
			ValdetorVaultName = valdetorVaultName;
			ValdetorProductName = valdetorProductName;
			InitializeComponent();
		}

		private void SqliteDatabaseConfigurationForm_Load(object sender, EventArgs e)
		{
			if (string.IsNullOrWhiteSpace(ValdetorVaultName))
			{
				throw new ArgumentNullException($"Unable to load vault name {ValdetorVaultName}. Ensure an appsettings.json file is configured.");
			}
			Log.Information($"ValdetorVaultName: {ValdetorVaultName}");
			var appDir = GetAppDir();
			// Returning here leaves the path box empty and the buttons in their designer state,
			// both enabled.
			if (appDir == null)
			{
				Log.Error("Unable to get application directory");
				MessageBox.Show("Unable to get application directory");
				return;
			}
			_scriptDir = Path.Combine(appDir, "Scripts");
			_sqliteSchemaPath = Path.Combine(appDir, "Scripts", "Schema.SQLite", "valdetor_sqlite_init.sql");

			// Static state shared with every later SqliteHelper call, so it must be set before
			// InitializeConfigForm and CheckDatabaseStatus run.
			SqliteHelper.ValdetorVaultName = ValdetorVaultName;

			InitializeConfigForm();
			CheckDatabaseStatus();
		}

		public static string GetAppDir()
		{
			return Path.GetDirectoryName(Application.ExecutablePath);
		}

		/// <summary>
		/// A stored connection string is used only if a file path can be read from it; otherwise
		/// SqliteConnectionString stays null. With no stored string, the default path is shown and
		/// saved to the vault at once.
		/// </summary>
		private void InitializeConfigForm()
		{
			var settings = VaultSettingsHelper.LoadSettings(ValdetorVaultName);
			var connectionString = settings?.SqliteConnectionString;
			if (connectionString != null)
			{
				var dbPath = SqliteHelper.GetDatabaseFilePath(connectionString);
				if (dbPath != null)
				{
					textBoxDatabasePath.Text = dbPath;
					SqliteConnectionString = connectionString;
				}
			}
			else
			{
				textBoxDatabasePath.Text = DefaultDatabasePath;
				SqliteConnectionString = SqliteHelper.GenerateConnectionString(DefaultDatabasePath);
				SaveSqliteSettings(DefaultDatabasePath);
			}
		}

		/// <summary>
		/// Picks one of four outcomes: no connection string, no file, file without tables, or a
		/// working database with tables. The first case returns without touching the buttons.
		/// </summary>
		private void CheckDatabaseStatus()
		{
			if (string.IsNullOrEmpty(SqliteConnectionString))
			{
				pictureCheckBox1.SetCheck(false);
				return;
			}
			var dbPath = SqliteHelper.GetDatabaseFilePath(SqliteConnectionString);
			if (dbPath == null || !File.Exists(dbPath))
			{
				pictureCheckBox1.SetCheck(false);
				buttonCreateDatabase.Enabled = true;
				buttonUpdateDatabase.Enabled = false;
				WriteText("Database file not found. Click 'Create Database' to create a new database.");
				return;
			}
			// Only this branch refreshes ConnectionStringResult, so a missing file leaves the
			// previous result in place.
			ConnectionStringResult = SqliteHelper.CheckConnection(SqliteConnectionString);
			if (ConnectionStringResult.CheckDatabaseSuccess)
			{
				pictureCheckBox1.SetCheck(true);
				if (ConnectionStringResult.DoTablesExist)
				{
					buttonUpdateDatabase.Enabled = true;
					buttonCreateDatabase.Enabled = false;
					CurrentVersion = SqliteHelper.GetVersion(SqliteConnectionString);
					WriteText($"Database found. Schema version: {CurrentVersion}");
					var sqliteVersion = SqliteHelper.GetSqliteVersion(SqliteConnectionString);
					WriteText($"SQLite version: {sqliteVersion}");
				}
				else
				{
					buttonUpdateDatabase.Enabled = false;
					buttonCreateDatabase.Enabled = true;
					WriteText("Database file exists but has no tables. Click 'Create Database' to initialize.");
				}
			}
			else
			{
				pictureCheckBox1.SetCheck(false);
				buttonCreateDatabase.Enabled = true;
				buttonUpdateDatabase.Enabled = false;
				WriteText("Could not connect to database. Click 'Create Database' to create a new database.");
			}
		}

		private void buttonBrowse_Click(object sender, EventArgs e)
		{
			using (var saveFileDialog = new SaveFileDialog
			{
				Title = "Select Database Location",
				Filter = "SQLite Database (*.db)|*.db|All files (*.*)|*.*",
				DefaultExt = "db",
				FileName = "valdetor.db",
				InitialDirectory = Path.GetDirectoryName(DefaultDatabasePath)
			})
			{
				// Tries to create the default folder so the dialog can open there; if that fails,
				// the dialog starts in My Documents instead.
				var directory = Path.GetDirectoryName(DefaultDatabasePath);
				if (directory != null && !Directory.Exists(directory))
				{
					try
					{
						Directory.CreateDirectory(directory);
					}
					catch
					{
						saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					}
				}

				if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
				{
					// Cleared first so the status messages that follow refer only to the newly
					// chosen file.
					textBoxOutput.Text = string.Empty;
					textBoxDatabasePath.Text = saveFileDialog.FileName;
					SqliteConnectionString = SqliteHelper.GenerateConnectionString(saveFileDialog.FileName);
					SaveSqliteSettings(saveFileDialog.FileName);
					CheckDatabaseStatus();
				}
			}
		}

		/// <summary>
		/// Loads the existing settings first so that other fields are kept, then overwrites only
		/// the connection string and the provider.
		/// </summary>
		private void SaveSqliteSettings(string databaseFilePath)
		{
			var settings = VaultSettingsHelper.LoadSettings(ValdetorVaultName) ?? new VaultSettingsData();
			settings.SqliteConnectionString = SqliteHelper.GenerateConnectionString(databaseFilePath);
			settings.DatabaseProvider = "Sqlite";
			VaultSettingsHelper.Save(settings, ValdetorVaultName);
		}

		private void buttonCreateDatabase_Click(object sender, EventArgs e)
		{
			textBoxOutput.Text = "";
			Cursor = Cursors.WaitCursor;

			try
			{
				if (string.IsNullOrEmpty(SqliteConnectionString))
				{
					WriteText("ERROR: No database path specified.");
					return;
				}

				var dbPath = SqliteHelper.GetDatabaseFilePath(SqliteConnectionString);
				if (dbPath == null)
				{
					WriteText("ERROR: Invalid database path.");
					return;
				}

				// SQLite needs the parent folder to exist before it can create the file.
				var directory = Path.GetDirectoryName(dbPath);
				if (directory != null && !Directory.Exists(directory))
				{
					WriteText($"Creating directory: {directory}");
					Directory.CreateDirectory(directory);
				}

				if (_sqliteSchemaPath == null || !File.Exists(_sqliteSchemaPath))
				{
					WriteText($"ERROR: SQLite schema file not found at: {_sqliteSchemaPath}");
					WriteText("Please ensure the application is properly installed.");
					return;
				}

				WriteText("Creating SQLite database...");
				WriteText($"Location: {dbPath}");
				// DoEvents lets the disabled button and the messages repaint before the blocking
				// create call.
				buttonCreateDatabase.Enabled = false;
				Application.DoEvents();
				SqliteHelper.CreateValdetorDatabase(SqliteConnectionString, _sqliteSchemaPath, null);
				WriteText("Database created successfully.");
				WriteText("");

				// Re-checking refreshes ConnectionStringResult. Only when tables now exist does it
				// continue into UpdateDatabase, which closes the form.
				CheckDatabaseStatus();
				if (ConnectionStringResult?.DoTablesExist == true)
				{
					WriteText("Tables created successfully.");
					UpdateDatabase();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error creating SQLite database");
				WriteText($"ERROR: {ex.Message}");
				// Any failure in creation or in the chained update lands here and makes Create
				// available again.
				buttonCreateDatabase.Enabled = true;
			}
			finally
			{
				Cursor = Cursors.Default;
			}
		}

		private void buttonUpdateDatabase_Click(object sender, EventArgs e)
		{
			UpdateDatabase();
		}

		/// <summary>
		/// Writes the secrets, then marks the form as updated before Close so that FormClosing does
		/// not ask for confirmation.
		/// </summary>
		private void UpdateDatabase()
		{
			if (string.IsNullOrEmpty(SqliteConnectionString))
			{
				WriteText("ERROR: No database connection.");
				return;
			}

			WriteText("Updating database configuration...");
			UpdateSecretsSqlite();
			WriteText("Configuration updated.");
			WriteText("");
			WriteText("Done!");

			buttonCreateDatabase.Enabled = false;
			buttonUpdateDatabase.Enabled = false;
			_databaseHasBeenUpdated = true;

			MessageBox.Show(this, "Database has been successfully configured.", "Database Ready", MessageBoxButtons.OK, MessageBoxIcon.Information);
			if (LaunchDesktopAfterUpdate)
			{
				DatabaseConfigurationForm.LaunchDesktop();
			}
			// Setting DialogResult tells the caller of ShowDialog that setup succeeded.
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// Throws only when called with no connection string; UpdateDatabase checks for that case
		/// before calling here.
		/// </summary>
		private void UpdateSecretsSqlite()
		{
			if (string.IsNullOrEmpty(SqliteConnectionString))
			{
				throw new InvalidOperationException("SQLite connection string is not set");
			}

			UpdateSecretsSqlite(SqliteConnectionString);
			WriteText("Secrets configured");
		}

		/// <summary>
		/// AddSecretIfNotExists keeps any value already stored, so the storage type and storage
		/// folder survive reruns. The AddOrUpdate calls overwrite the upload folder, authentication
		/// method, product name and provider every time.
		/// </summary>
		public static void UpdateSecretsSqlite(string connectionString)
		{
			var secretsHelper = new SqliteSecretsHelper(connectionString);
			secretsHelper.LoadAll();

			secretsHelper.AddOrUpdateRawSecret("AmCharts:LicenseKey", "YOUR_AMCHARTS_LICENSE_KEY");
			secretsHelper.AddSecretIfNotExists("StorageLocationType", "FileStorage");

			var localStorageDir = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"valdetor", "galviZa", "storage");
			secretsHelper.AddSecretIfNotExists("LocalStorageDirectory", localStorageDir);

			// Ends with a separator, for example C:\ProgramData\valdetor\galviZa\temp\.
			var uploadDir = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
				"valdetor", "galviZa", "temp" + Path.DirectorySeparatorChar);
			secretsHelper.AddOrUpdateSecret("FileUpload:UploadedFileDumpDir", uploadDir);
			secretsHelper.AddOrUpdateSecret("AuthenticationMethod", "Desktop");
			secretsHelper.AddOrUpdateSecret("ProductName", "galviZa");
			secretsHelper.AddOrUpdateSecret("DatabaseProvider", "Sqlite");

			// The count includes secrets read by LoadAll plus any that were added.
			Log.Information($"Secrets configured: {secretsHelper.SecretList.Count} entries");
		}

		/// <summary>
		/// Always logs. It appends to the output box only while that box exists and is not
		/// disposed, and it puts a newline before each message, so the box starts with an empty
		/// line.
		/// </summary>
		private void WriteText(string message)
		{
			Log.Information(message);
			if (textBoxOutput != null && !textBoxOutput.IsDisposed)
			{
				textBoxOutput.AppendText($"{Environment.NewLine}{message}");
			}
		}

		/// <summary>
		/// Cancels the close unless the user answers Yes, but only when no update has run and the
		/// form was not started manually.
		/// </summary>
		private void SqliteDatabaseConfigurationForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!_databaseHasBeenUpdated && !StartedManually)
			{
				var result = MessageBox.Show(
					"Are you sure you want to exit without configuring the database? The application might not work properly.",
					"Question",
					MessageBoxButtons.YesNo);

				if (result != DialogResult.Yes)
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds the layout and subscribes the click, Load and FormClosing handlers. The path box
		/// is read-only, so the path can be changed only through Browse.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(SqliteDatabaseConfigurationForm));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.pictureCheckBox1 = new PictureCheckBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.textBoxDatabasePath = new System.Windows.Forms.TextBox();
			this.textBoxOutput = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.label6 = new System.Windows.Forms.Label();
			this.buttonUpdateDatabase = new System.Windows.Forms.Button();
			this.buttonCreateDatabase = new System.Windows.Forms.Button();
			this.groupBox1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.pictureCheckBox1);
			this.groupBox1.Controls.Add(this.buttonBrowse);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.textBoxDatabasePath);
			this.groupBox1.Location = new System.Drawing.Point(12, 111);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(601, 93);
			this.groupBox1.TabIndex = 22;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "SQLite Database";
			// 
			// pictureCheckBox1
			// 
			this.pictureCheckBox1.Location = new System.Drawing.Point(536, 14);
			this.pictureCheckBox1.Name = "pictureCheckBox1";
			this.pictureCheckBox1.Size = new System.Drawing.Size(59, 73);
			this.pictureCheckBox1.TabIndex = 14;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new System.Drawing.Point(456, 36);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 13;
			this.buttonBrowse.Text = "Browse...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(22, 39);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(76, 15);
			this.label2.TabIndex = 10;
			this.label2.Text = "Database file";
			// 
			// textBoxDatabasePath
			// 
			this.textBoxDatabasePath.Location = new System.Drawing.Point(112, 36);
			this.textBoxDatabasePath.Name = "textBoxDatabasePath";
			this.textBoxDatabasePath.ReadOnly = true;
			this.textBoxDatabasePath.Size = new System.Drawing.Size(338, 23);
			this.textBoxDatabasePath.TabIndex = 11;
			// 
			// textBoxOutput
			// 
			this.textBoxOutput.Location = new System.Drawing.Point(10, 268);
			this.textBoxOutput.Multiline = true;
			this.textBoxOutput.Name = "textBoxOutput";
			this.textBoxOutput.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxOutput.Size = new System.Drawing.Size(603, 252);
			this.textBoxOutput.TabIndex = 23;
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.MenuHighlight;
			this.panel1.Controls.Add(this.label6);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(627, 105);
			this.panel1.TabIndex = 24;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Font = new System.Drawing.Font("Segoe UI", 24F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.label6.ForeColor = System.Drawing.Color.White;
			this.label6.Location = new System.Drawing.Point(125, 31);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(365, 45);
			this.label6.TabIndex = 19;
			this.label6.Text = "SQLite Configuration";
			// 
			// buttonUpdateDatabase
			// 
			this.buttonUpdateDatabase.Location = new System.Drawing.Point(430, 224);
			this.buttonUpdateDatabase.Name = "buttonUpdateDatabase";
			this.buttonUpdateDatabase.Size = new System.Drawing.Size(177, 23);
			this.buttonUpdateDatabase.TabIndex = 25;
			this.buttonUpdateDatabase.Text = "Update Configuration";
			this.buttonUpdateDatabase.UseVisualStyleBackColor = true;
			this.buttonUpdateDatabase.Click += new System.EventHandler(this.buttonUpdateDatabase_Click);
			// 
			// buttonCreateDatabase
			// 
			this.buttonCreateDatabase.Location = new System.Drawing.Point(22, 224);
			this.buttonCreateDatabase.Name = "buttonCreateDatabase";
			this.buttonCreateDatabase.Size = new System.Drawing.Size(138, 23);
			this.buttonCreateDatabase.TabIndex = 27;
			this.buttonCreateDatabase.Text = "Create Database";
			this.buttonCreateDatabase.UseVisualStyleBackColor = true;
			this.buttonCreateDatabase.Click += new System.EventHandler(this.buttonCreateDatabase_Click);
			// 
			// SqliteDatabaseConfigurationForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(627, 532);
			this.Controls.Add(this.buttonCreateDatabase);
			this.Controls.Add(this.buttonUpdateDatabase);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.textBoxOutput);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SqliteDatabaseConfigurationForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "valdetor Studio SQLite Database Configuration";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SqliteDatabaseConfigurationForm_FormClosing);
			this.Load += new System.EventHandler(this.SqliteDatabaseConfigurationForm_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
