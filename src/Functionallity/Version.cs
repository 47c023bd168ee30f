using System;
using System.Windows.Forms;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using L2J_Launcher.Properties;
using L2J_Launcher.General;
using System.ComponentModel;
using Newtonsoft.Json;
using Sentry;

namespace L2J_Launcher.Functionallity
{
    class Version
    {
        Form calledFromForm;

        public Version()
        {

        }

        public Version(Form form)
        {
            this.calledFromForm = form;
        }

        public void checkForUpdates()
        {
            ((Form1)calledFromForm).GetProgressBar().Value = 0;
            ((Form1)calledFromForm).GetPlayButton().Enabled = false;
            ((Form1)calledFromForm).GetFixButton().Enabled = false;
            downloadData();
        }

        private void downloadData()
        {
            WebClient webClient = new WebClient();
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(dataDownloadCompleted);
            webClient.DownloadFileAsync(new Uri(Constants.githubPath + "/data.json"), Constants.rootPath + "/data.json");

        }

        private void dataDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Constants.raven.CaptureException(e.Error);
                MessageBox.Show(e.Error.ToString() + (" Message: " + e.Error.Message));
                return;
            }
            if (e.Cancelled == true)
            {
                Constants.raven.CaptureMessage("Data.json download cancelled : " + e.Cancelled.ToString());
                MessageBox.Show("Cancelled..");

                return;
            }
            if (!File.Exists(Constants.rootPath + "/data.json"))
            {
                MessageBox.Show("We can't verify your files now. Please try later, our ftp server is offline.");
                return;
            }
            JObject o1;
            using (StreamReader file = File.OpenText(Constants.rootPath + "/data.json"))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                o1 = (JObject)JObject.ReadFrom(reader);
                reader.Close();
                checkLauncherVersion(o1);
            }
        }



        private void checkLauncherVersion(JObject data)
        {
            if (((String)data["info"]["launcher_version"]).CompareTo((string)Settings.Default.LAUNCHER_VERSION) > 0)
            {
                MessageBox.Show("There's an update for this launcher,  please wait for the download to begin.");
                LauncherUpdater auto = new LauncherUpdater(calledFromForm, data);
                auto.Show();
                auto.downloadFiles();
   
            }
            else
            {
                checkPatchVersion(data);
            }
        }

        private void checkPatchVersion(JObject data)
        {
            if (((String)data["info"]["patch_version"]).CompareTo((string)Settings.Default.PATCH_VERSION) > 0)
            {
                MessageBox.Show("There's an update for this patch,  please wait for the download to begin.");
                Downloader auto = new Downloader(data, calledFromForm );
                auto.DownloadAllFiles();

            }
            else
            {
                if (File.Exists(Constants.rootPath + "/data.json")) File.Delete(Constants.rootPath + "/data.json");
                ((Form1)calledFromForm).GetProgressBar().Value = 100;
                ((Form1)calledFromForm).GetPlayButton().Enabled = true;
                ((Form1)calledFromForm).GetFixButton().Enabled = true;
                MessageBox.Show("You files are updated.");

            }
        }

    }
}
