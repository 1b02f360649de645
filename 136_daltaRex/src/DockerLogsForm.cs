/*
 * Shows a container's recent log output: the constructor stores the service and container and
 * titles the window, then both form load and each Refresh click run one shared fetch. The line
 * count comes from the tail drop-down. During a fetch Refresh is disabled and the wait cursor
 * shows, and the text box ends up holding either the logs scrolled to the end or an error message.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;
using valdetor.Services.Docker;

namespace daltaRex
{
    /// <summary>
    /// Read-only log viewer for a Docker container. Loads the last N lines via
    /// <see cref="IDockerService.GetContainerLogsAsync(string, int, System.Threading.CancellationToken)"/>.
    /// </summary>
    public partial class DockerLogsForm : Form
    {
        private readonly IDockerService _docker;
        private readonly DockerContainerInfo _container;

        public DockerLogsForm(IDockerService docker, DockerContainerInfo container)
        {
            _docker = docker ?? throw new ArgumentNullException(nameof(docker));
            _container = container ?? throw new ArgumentNullException(nameof(container));
            InitializeComponent();
            Text = $"Logs - {_container.Name} ({_container.ShortId})";
        }

        private async void DockerLogsForm_Load(object sender, EventArgs e)
        {
            await LoadLogsAsync();
        }

        private async void buttonRefresh_Click(object sender, EventArgs e)
        {
            await LoadLogsAsync();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private async Task LoadLogsAsync()
        {
            // Falls back to 500 when no item is selected or it fails to parse; the designer
            // preselects "500", so both paths normally agree.
            int tail = 500;
            if (int.TryParse(comboTail.SelectedItem?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed))
            {
                tail = parsed;
            }

            // Keeps a second fetch from starting while this one is still awaited.
            buttonRefresh.Enabled = false;
            UseWaitCursor = true;
            try
            {
                var logs = await _docker.GetContainerLogsAsync(_container.Id, tail);
                textBoxLogs.Text = logs;
                // Moving the caret to the end and scrolling there brings the newest lines into
                // view.
                textBoxLogs.SelectionStart = textBoxLogs.TextLength;
                textBoxLogs.ScrollToCaret();
            }
            catch (Exception ex)
            {
                // Any failure replaces the previous text, so the exception never leaves the async
                // void handlers.
                textBoxLogs.Text = "Error reading logs: " + ex.Message;
            }
            finally
            {
                buttonRefresh.Enabled = true;
                UseWaitCursor = false;
            }
        }
    }
}
