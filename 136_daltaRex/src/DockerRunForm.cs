/*
 * Builds a modal dialog that turns the user's choices into a DockerRunRequest for a new container.
 * The constructor stores the image list, creates the controls, and then fills the image dropdown,
 * in that order. The Add and Remove buttons edit three grids: ports, environment variables and
 * mounts. Run checks and reads the image, name, grids and checkboxes into RunRequest and closes
 * with OK. Cancel clears RunRequest, so callers should read it only after an OK result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using valdetor.Services.Docker;

namespace daltaRex
{
	/// <summary>
	/// Modal form for launching a new container. Downloaded images are listed
	/// in a dropdown by tag. Port, env, and volume rows go through DataGridView
	/// for low-friction editing without a custom row-collection control.
	/// </summary>
	public class DockerRunForm : Form
	{
		/// <summary>
		/// Never null, because the constructor replaces a null list with an empty array.
		/// </summary>
		private readonly IReadOnlyList<DockerImageInfo> _images;
		private readonly DockerImageInfo _preselected;

		private IContainer components;
		private Label labelImage;
		private ComboBox comboImage;
		private Label labelName;
		private TextBox textName;
		private Label labelPorts;
		private DataGridView gridPorts;
		private DataGridViewTextBoxColumn colHostPort;
		private DataGridViewTextBoxColumn colContainerPort;
		private DataGridViewComboBoxColumn colProtocol;
		private Button buttonAddPort;
		private Button buttonRemovePort;
		private Label labelEnv;
		private DataGridView gridEnv;
		private DataGridViewTextBoxColumn colEnvKey;
		private DataGridViewTextBoxColumn colEnvValue;
		private Button buttonAddEnv;
		private Button buttonRemoveEnv;
		private Label labelMounts;
		private DataGridView gridMounts;
		private DataGridViewTextBoxColumn colMountHost;
		private DataGridViewTextBoxColumn colMountContainer;
		private DataGridViewCheckBoxColumn colMountReadOnly;
		private Button buttonAddMount;
		private Button buttonRemoveMount;
		private CheckBox checkAutoRemove;
		private CheckBox checkRestartUnlessStopped;
		private Button buttonRun;
		private Button buttonCancel;

		/// <summary>
		/// Stays null unless Run succeeds, and Cancel sets it back to null.
		/// </summary>
		public DockerRunRequest RunRequest { get; private set; }

		public DockerRunForm( IReadOnlyList<DockerImageInfo> images, DockerImageInfo preselected )
		{
			_images = images ?? Array.Empty<DockerImageInfo>();
			_preselected = preselected;
			// Must run before PopulateImageDropdown, because comboImage is created here.
			InitializeComponent();
			PopulateImageDropdown();
		}

		private void PopulateImageDropdown()
		{
			var tags = _images.SelectMany( i => i.Tags )
				.Where( t => !string.IsNullOrWhiteSpace( t ) && t != "<none>:<none>" )
				.Distinct( StringComparer.Ordinal )
				.OrderBy( t => t, StringComparer.OrdinalIgnoreCase )
				.ToArray();
			comboImage.Items.Clear();
			foreach ( var tag in tags )
			{
				comboImage.Items.Add( tag );
			}

			// The preselected image's first real tag is chosen only if it is in the list.
			// Otherwise the first item is chosen, and an empty list leaves nothing selected, which
			// Run then rejects.
			var initial = _preselected?.Tags.FirstOrDefault( t => t != "<none>:<none>" );
			if ( !string.IsNullOrEmpty( initial ) && comboImage.Items.Contains( initial ) )
			{
				comboImage.SelectedItem = initial;
				return;
			}
			if ( comboImage.Items.Count > 0 )
			{
				comboImage.SelectedIndex = 0;
			}
		}

		private void buttonAddPort_Click( object sender, EventArgs e )
		{
			// Adds an editable row already filled with 8080→8080/tcp, using the column names set
			// in InitializeComponent.
			var idx = gridPorts.Rows.Add();
			gridPorts.Rows[ idx ].Cells[ "Host" ].Value = "8080";
			gridPorts.Rows[ idx ].Cells[ "Container" ].Value = "8080";
			gridPorts.Rows[ idx ].Cells[ "Protocol" ].Value = "tcp";
		}

		private void buttonRemovePort_Click( object sender, EventArgs e )
		{
			RemoveSelectedRows( gridPorts );
		}

		private void buttonAddEnv_Click( object sender, EventArgs e )
		{
			gridEnv.Rows.Add( string.Empty, string.Empty );
		}

		private void buttonRemoveEnv_Click( object sender, EventArgs e )
		{
			RemoveSelectedRows( gridEnv );
		}

		private void buttonAddMount_Click( object sender, EventArgs e )
		{
			gridMounts.Rows.Add( string.Empty, string.Empty, false );
		}

		private void buttonRemoveMount_Click( object sender, EventArgs e )
		{
			RemoveSelectedRows( gridMounts );
		}

		private static void RemoveSelectedRows( DataGridView grid )
		{
			// The selection is copied first because removing rows while enumerating the selection
			// changes it. Rows holding a selected cell count as selected. The uncommitted new row
			// cannot be removed, so it is excluded.
			foreach ( var row in grid.SelectedCells.Cast<DataGridViewCell>().Select( c => c.OwningRow ).Concat( grid.SelectedRows.Cast<DataGridViewRow>() ).Distinct().Where( r => r != null && !r.IsNewRow ).ToList() )
			{
				grid.Rows.Remove( row );
			}
		}

		private void buttonRun_Click( object sender, EventArgs e )
		{
			var image = comboImage.SelectedItem?.ToString();
			if ( string.IsNullOrWhiteSpace( image ) )
			{
				MessageBox.Show( this, "Pick an image first.", "Run", MessageBoxButtons.OK, MessageBoxIcon.Information );
				// Resetting to None keeps the dialog open so the user can correct the input.
				DialogResult = DialogResult.None;
				return;
			}

			// Commits any cell still being edited, so the loops below read its typed value and not
			// the old one.
			gridPorts.EndEdit();
			gridEnv.EndEdit();
			gridMounts.EndEdit();

			var ports = new List<DockerPortMapping>();
			foreach ( DataGridViewRow row in gridPorts.Rows )
			{
				if ( row.IsNewRow )
				{
					continue;
				}
				// One bad row stops the whole run. A blank cell or a value outside the ushort
				// range, such as "70000", fails to parse, and no request is built.
				if ( !ushort.TryParse( row.Cells[ "Host" ].Value?.ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var host ) ||
					 !ushort.TryParse( row.Cells[ "Container" ].Value?.ToString(), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var ctn ) )
				{
					MessageBox.Show( this, "Port mapping rows need numeric host and container ports between 1 and 65535.", "Run", MessageBoxButtons.OK, MessageBoxIcon.Warning );
					DialogResult = DialogResult.None;
					return;
				}
				var proto = row.Cells[ "Protocol" ].Value?.ToString();
				// A blank protocol cell falls back to tcp.
				if ( string.IsNullOrWhiteSpace( proto ) )
				{
					proto = "tcp";
				}
				ports.Add( new DockerPortMapping { HostPort = host, ContainerPort = ctn, Protocol = proto } );
			}

			var env = new Dictionary<string, string>( StringComparer.Ordinal );
			foreach ( DataGridViewRow row in gridEnv.Rows )
			{
				if ( row.IsNewRow )
				{
					continue;
				}
				var key = row.Cells[ "Key" ].Value?.ToString();
				var value = row.Cells[ "Value" ].Value?.ToString() ?? string.Empty;
				// Rows with a blank key are skipped. Keys are trimmed and values are not, so rows
				// "A" and " A " share one entry and the later row's value wins.
				if ( !string.IsNullOrWhiteSpace( key ) )
				{
					env[ key.Trim() ] = value;
				}
			}

			var mounts = new List<DockerVolumeMount>();
			foreach ( DataGridViewRow row in gridMounts.Rows )
			{
				if ( row.IsNewRow )
				{
					continue;
				}
				var host = row.Cells[ "HostPath" ].Value?.ToString();
				var ctn = row.Cells[ "ContainerPath" ].Value?.ToString();
				// A checkbox cell the user never touched may hold null, so anything other than a
				// true bool counts as read-write.
				var ro = row.Cells[ "ReadOnly" ].Value is bool b && b;
				// A mount row with either path blank is skipped without a message, unlike a bad
				// port row, which stops the run.
				if ( string.IsNullOrWhiteSpace( host ) || string.IsNullOrWhiteSpace( ctn ) )
				{
					continue;
				}
				mounts.Add( new DockerVolumeMount { HostPath = host.Trim(), ContainerPath = ctn.Trim(), ReadOnly = ro } );
			}

			// Auto-remove overrides the restart option: with both boxes checked,
			// RestartUnlessStopped is false.
			RunRequest = new DockerRunRequest
			{
				Image = image,
				Name = textName.Text.Trim(),
				PortMappings = ports,
				Environment = env,
				Mounts = mounts,
				AutoRemove = checkAutoRemove.Checked,
				RestartUnlessStopped = !checkAutoRemove.Checked && checkRestartUnlessStopped.Checked,
			};
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click( object sender, EventArgs e )
		{
			// Escape also lands here, because this button is the form's CancelButton.
			RunRequest = null;
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Builds the fixed layout. The grid column Name values ("Host", "Key", "HostPath" and the
		/// rest) are the keys that the click handlers use to read cells, so renaming one breaks
		/// those lookups.
		/// </summary>
		private void InitializeComponent()
		{
			labelImage = new Label();
			comboImage = new ComboBox();
			labelName = new Label();
			textName = new TextBox();
			labelPorts = new Label();
			gridPorts = new DataGridView();
			colHostPort = new DataGridViewTextBoxColumn();
			colContainerPort = new DataGridViewTextBoxColumn();
			colProtocol = new DataGridViewComboBoxColumn();
			buttonAddPort = new Button();
			buttonRemovePort = new Button();
			labelEnv = new Label();
			gridEnv = new DataGridView();
			colEnvKey = new DataGridViewTextBoxColumn();
			colEnvValue = new DataGridViewTextBoxColumn();
			buttonAddEnv = new Button();
			buttonRemoveEnv = new Button();
			labelMounts = new Label();
			gridMounts = new DataGridView();
			colMountHost = new DataGridViewTextBoxColumn();
			colMountContainer = new DataGridViewTextBoxColumn();
			colMountReadOnly = new DataGridViewCheckBoxColumn();
			buttonAddMount = new Button();
			buttonRemoveMount = new Button();
			checkAutoRemove = new CheckBox();
			checkRestartUnlessStopped = new CheckBox();
			buttonRun = new Button();
			buttonCancel = new Button();
			( (ISupportInitialize)gridPorts ).BeginInit();
			( (ISupportInitialize)gridEnv ).BeginInit();
			( (ISupportInitialize)gridMounts ).BeginInit();
			SuspendLayout();

			labelImage.AutoSize = true;
			labelImage.Location = new Point( 12, 12 );
			labelImage.Text = "Image:";

			comboImage.Location = new Point( 120, 9 );
			comboImage.Size = new Size( 450, 23 );
			comboImage.DropDownStyle = ComboBoxStyle.DropDownList;

			labelName.AutoSize = true;
			labelName.Location = new Point( 12, 44 );
			labelName.Text = "Container name:";

			textName.Location = new Point( 120, 41 );
			textName.Size = new Size( 450, 23 );
			textName.PlaceholderText = "(optional - leave blank for auto-generated)";

			labelPorts.AutoSize = true;
			labelPorts.Location = new Point( 12, 80 );
			labelPorts.Text = "Port mappings:";

			gridPorts.Location = new Point( 120, 76 );
			gridPorts.Size = new Size( 370, 100 );
			gridPorts.AllowUserToResizeRows = false;
			gridPorts.RowHeadersVisible = false;
			gridPorts.AutoGenerateColumns = false;
			gridPorts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridPorts.Columns.Add( colHostPort );
			gridPorts.Columns.Add( colContainerPort );
			gridPorts.Columns.Add( colProtocol );

			colHostPort.Name = "Host";
			colHostPort.HeaderText = "Host";
			colContainerPort.Name = "Container";
			colContainerPort.HeaderText = "Container";
			colProtocol.Name = "Protocol";
			colProtocol.HeaderText = "Protocol";
			colProtocol.Items.AddRange( new object[] { "tcp", "udp" } );

			buttonAddPort.Location = new Point( 496, 76 );
			buttonAddPort.Size = new Size( 74, 24 );
			buttonAddPort.Text = "Add";
			buttonAddPort.UseVisualStyleBackColor = true;
			buttonAddPort.Click += buttonAddPort_Click;

			buttonRemovePort.Location = new Point( 496, 102 );
			buttonRemovePort.Size = new Size( 74, 24 );
			buttonRemovePort.Text = "Remove";
			buttonRemovePort.UseVisualStyleBackColor = true;
			buttonRemovePort.Click += buttonRemovePort_Click;

			labelEnv.AutoSize = true;
			labelEnv.Location = new Point( 12, 192 );
			labelEnv.Text = "Env variables:";

			gridEnv.Location = new Point( 120, 188 );
			gridEnv.Size = new Size( 370, 100 );
			gridEnv.AllowUserToResizeRows = false;
			gridEnv.RowHeadersVisible = false;
			gridEnv.AutoGenerateColumns = false;
			gridEnv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridEnv.Columns.Add( colEnvKey );
			gridEnv.Columns.Add( colEnvValue );

			colEnvKey.Name = "Key";
			colEnvKey.HeaderText = "Key";
			colEnvValue.Name = "Value";
			colEnvValue.HeaderText = "Value";

			buttonAddEnv.Location = new Point( 496, 188 );
			buttonAddEnv.Size = new Size( 74, 24 );
			buttonAddEnv.Text = "Add";
			buttonAddEnv.UseVisualStyleBackColor = true;
			buttonAddEnv.Click += buttonAddEnv_Click;

			buttonRemoveEnv.Location = new Point( 496, 214 );
			buttonRemoveEnv.Size = new Size( 74, 24 );
			buttonRemoveEnv.Text = "Remove";
			buttonRemoveEnv.UseVisualStyleBackColor = true;
			buttonRemoveEnv.Click += buttonRemoveEnv_Click;

			labelMounts.AutoSize = true;
			labelMounts.Location = new Point( 12, 304 );
			labelMounts.Text = "Volume mounts:";

			gridMounts.Location = new Point( 120, 300 );
			gridMounts.Size = new Size( 370, 100 );
			gridMounts.AllowUserToResizeRows = false;
			gridMounts.RowHeadersVisible = false;
			gridMounts.AutoGenerateColumns = false;
			gridMounts.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			gridMounts.Columns.Add( colMountHost );
			gridMounts.Columns.Add( colMountContainer );
			gridMounts.Columns.Add( colMountReadOnly );

			colMountHost.Name = "HostPath";
			colMountHost.HeaderText = "Host path";
			colMountContainer.Name = "ContainerPath";
			colMountContainer.HeaderText = "Container path";
			colMountReadOnly.Name = "ReadOnly";
			colMountReadOnly.HeaderText = "RO";

			buttonAddMount.Location = new Point( 496, 300 );
			buttonAddMount.Size = new Size( 74, 24 );
			buttonAddMount.Text = "Add";
			buttonAddMount.UseVisualStyleBackColor = true;
			buttonAddMount.Click += buttonAddMount_Click;

			buttonRemoveMount.Location = new Point( 496, 326 );
			buttonRemoveMount.Size = new Size( 74, 24 );
			buttonRemoveMount.Text = "Remove";
			buttonRemoveMount.UseVisualStyleBackColor = true;
			buttonRemoveMount.Click += buttonRemoveMount_Click;

			checkAutoRemove.AutoSize = true;
			checkAutoRemove.Location = new Point( 120, 416 );
			checkAutoRemove.Text = "Auto-remove on exit";
			checkAutoRemove.UseVisualStyleBackColor = true;

			checkRestartUnlessStopped.AutoSize = true;
			checkRestartUnlessStopped.Location = new Point( 284, 416 );
			checkRestartUnlessStopped.Text = "Restart unless stopped";
			checkRestartUnlessStopped.Checked = true;
			checkRestartUnlessStopped.UseVisualStyleBackColor = true;

			buttonRun.Location = new Point( 394, 446 );
			buttonRun.Size = new Size( 80, 30 );
			buttonRun.Text = "Run";
			buttonRun.UseVisualStyleBackColor = true;
			buttonRun.Click += buttonRun_Click;

			buttonCancel.Location = new Point( 490, 446 );
			buttonCancel.Size = new Size( 80, 30 );
			buttonCancel.Text = "Cancel";
			buttonCancel.UseVisualStyleBackColor = true;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Click += buttonCancel_Click;

			ClientSize = new Size( 584, 491 );
			Controls.Add( labelImage );
			Controls.Add( comboImage );
			Controls.Add( labelName );
			Controls.Add( textName );
			Controls.Add( labelPorts );
			Controls.Add( gridPorts );
			Controls.Add( buttonAddPort );
			Controls.Add( buttonRemovePort );
			Controls.Add( labelEnv );
			Controls.Add( gridEnv );
			Controls.Add( buttonAddEnv );
			Controls.Add( buttonRemoveEnv );
			Controls.Add( labelMounts );
			Controls.Add( gridMounts );
			Controls.Add( buttonAddMount );
			Controls.Add( buttonRemoveMount );
			Controls.Add( checkAutoRemove );
			Controls.Add( checkRestartUnlessStopped );
			Controls.Add( buttonRun );
			Controls.Add( buttonCancel );
			Text = "Run a new container";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = buttonRun;
			CancelButton = buttonCancel;
			( (ISupportInitialize)gridPorts ).EndInit();
			( (ISupportInitialize)gridEnv ).EndInit();
			( (ISupportInitialize)gridMounts ).EndInit();
			ResumeLayout( false );
			PerformLayout();
		}
	}
}
