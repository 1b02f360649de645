using System;
using System.Windows.Forms;

namespace galviZa.Configuration;

/// <summary>
///   Dialog that allos entering the configuration for database access to
///   an existing database or a database to be created.
/// </summary>
public partial class DatabaseSettingsForm : Form
{
	/// <summary>
	///   Initializes a new instance of the <see cref="DatabaseSettingsForm" /> class.
	/// </summary>
	public DatabaseSettingsForm()
	{
		InitializeComponent();
	}

	/// <summary>
	///   Gets or sets the database connection settings.
	/// </summary>
	/// <value>
	///   The database connection settings.
	/// </value>
	public SqlServerDataSourceSettings Settings { get; set; }

	/// <summary>
	///   Handles the Load event of the SettingsForm control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private void DatabaseSettingsForm_Load(object? sender, EventArgs e)
	{
		// Read before this form assigns Settings; a caller that passes none is adding a new
		// configuration.
		_addNew = Settings == null; // True if a new database configuration is added.

		if (Settings != null)
		{
			// Restore existing settings
			textBoxServerName.Text = Settings.SqlServerName;

			if ( Settings.IntegratedSecurity )
			{
				comboBoxAuthentication.SelectedIndex = 0;
			}
			else
			{
				comboBoxAuthentication.SelectedIndex = 1;
			}

			textBoxUsername.Text = Settings.Username;
			textBoxPassword.Text = Settings.Password;
		}
		else
		{
			// The combo starts at -1, so this assignment raises SelectedIndexChanged and sets the
			// credential panel state.
			comboBoxAuthentication.SelectedIndex = 0;
		}
	}

	/// <summary>
	///   Handles the Click event of the buttonTest control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private void buttonTest_Click(object? sender, EventArgs e)
	{
		var result = this.CheckConnection();
		pictureCheckBox1.SetCheck(result.CheckServerSuccess);
	}

	private void comboBoxAuthentication_SelectedIndexChanged(object? sender, EventArgs e)
	{
		this.EnableControls();
		pictureCheckBox1.ClearCheck();
	}

	private void EnableControls()
	{
		// Index 0 is "Windows Authentication", the first combo item, so login and password are
		// editable only for SQL Server Authentication.
		panelSqlAuthentication.Enabled = comboBoxAuthentication.SelectedIndex != 0;
	}

	private CheckConnectionResult CheckConnection()
	{
		// Builds the connection from the current fields rather than from Settings, so Check tests
		// unsaved input; the database name is always the databaseName constant.
		return SqlServerHelper.CheckConnection(this.GetSettingsData().GenerateConnectionString(10, false));
	}

	private SqlServerDataSourceSettings GetSettingsData()
	{
		return new SqlServerDataSourceSettings
		{
			SqlServerName = textBoxServerName.Text,
			IntegratedSecurity = comboBoxAuthentication.SelectedIndex == 0,
			Username = textBoxUsername.Text,
			Password = textBoxPassword.Text,
			DatabaseName = databaseName
		};
	}

	private bool ValidateSettings()
	{
		if (string.IsNullOrEmpty(textBoxServerName.Text))
		{
			return false;
		}

		// Windows Authentication needs no login or password, so empty credential fields are
		// accepted.
		if (comboBoxAuthentication.SelectedIndex == 0)
		{
			return true;
		}

		if (string.IsNullOrEmpty(textBoxUsername.Text))
		{
			return false;
		}

		if (string.IsNullOrEmpty(textBoxPassword.Text))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	///   Handles the Click event of the buttonOK control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private void buttonOK_Click(object? sender, EventArgs e)
	{
		// Validate the basic settings
		if (!this.ValidateSettings())
		{
			// Incomplete input shows as a failed check without contacting the server.
			pictureCheckBox1.SetCheck(false);
			return;
		}

		// Check if we can connect to the database server
		var result = this.CheckConnection();
		pictureCheckBox1.SetCheck(result.CheckServerSuccess);

		if (!result.CheckServerSuccess)
		{
			return;
		}

		// Settings is replaced only after the server answered, so a failed OK leaves the caller's
		// previous Settings untouched and keeps the dialog open.
		Settings = this.GetSettingsData();
		this.DialogResult = DialogResult.OK;
		this.Close();
	}

	/// <summary>
	///   Handles the Click event of the cancelButton control.
	/// </summary>
	/// <param name="sender">The source of the event.</param>
	/// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
	private void buttonCancel_Click(object? sender, EventArgs e)
	{
		this.DialogResult = DialogResult.Cancel;
		this.Close();
	}

	private void textBoxServerName_TextChanged(object? sender, EventArgs e)
	{
		pictureCheckBox1.ClearCheck();
	}

	private void buttonShowPassword_Click(object? sender, EventArgs e)
	{
		if (textBoxPassword.PasswordChar == 0)
		{
			textBoxPassword.PasswordChar = '*';
			buttonShowPassword.Text = "Show";
		}
		else
		{
			textBoxPassword.PasswordChar = '\0';
			buttonShowPassword.Text = "Hide";
		}
	}
}
