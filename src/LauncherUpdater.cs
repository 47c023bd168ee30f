/*
 * Progress window for the launcher's own update. It keeps the JSON data it was given, and
 * downloadFiles passes both to LauncherDownloader, which reaches the bar and percentage label
 * through the getters.
 */
using System.Windows.Forms;
using L2J_Launcher.Functionallity;
using Newtonsoft.Json.Linq;

namespace L2J_Launcher
{
    public partial class LauncherUpdater : Form
    {
        private JObject data;

        public LauncherUpdater(Form form, JObject data)
        {
            InitializeComponent();
            this.Owner = form;
            this.data = data;
        }

        public void downloadFiles()
        {
            new LauncherDownloader(data, this).DownloadAllFiles();
        }

        public ProgressBar GetProgressBar()
        {
            return progressBar;
        }

        public Label GetProgressBarLabel()
        {
            return progressBarLabel;
        }
    }
}
