/*
 * Small control window whose End Server button passes the request to the assigned main form, and
 * does nothing while MainAppForm is unassigned.
 */
namespace galviZa
{
	using System;
	using System.Windows.Forms;

	public partial class ServerControllerForm : Form
	{
		public MainForm MainAppForm { get; set; }

		public ServerControllerForm()
		{
			this.InitializeComponent();
		}

		private void buttonLoading_Click( object sender, EventArgs e )
		{

		}

		private void buttonStartServer_Click( object sender, EventArgs e )
		{
		}

		private void buttonEndServer_Click( object sender, EventArgs e )
		{
			MainAppForm?.EndServer();
		}
	}
}
