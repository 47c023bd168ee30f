using System;
using System.Windows.Forms;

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
