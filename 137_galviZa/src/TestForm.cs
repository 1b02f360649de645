/*
 * Plain window that only shows its designer-built menu, panel and strips.
 */
namespace galviZa
{
	using System.Windows.Forms;

	public partial class TestForm : Form
	{
		public TestForm()
		{
			this.InitializeComponent();
		}
	}
}
