/*
 * Main launcher window. Loading it, or pressing Fix after the saved patch version is cleared,
 * passes the form to Functionallity.Version for an update check. Play starts system/l2.exe under
 * rootPath, and the getters give the update code the bar and buttons.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using L2J_Launcher.General;
using L2J_Launcher.Properties;

namespace L2J_Launcher
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            new Functionallity.Version(this).checkForUpdates();
        }

        private void playButton_Click(object sender, EventArgs e)
        {
            Process.Start(Constants.rootPath + "/system/l2.exe");
        }

        private void fixButton_Click(object sender, EventArgs e)
        {
            // With the saved version empty, the next check downloads every game file again, as the
            // Fix test expects.
            Settings.Default.PATCH_VERSION = "";
            new Functionallity.Version(this).checkForUpdates();
        }

        public ProgressBar GetProgressBar()
        {
            return progressBar;
        }

        public Button GetPlayButton()
        {
            return playButton;
        }

        public Button GetFixButton()
        {
            return fixButton;
        }
    }
}
