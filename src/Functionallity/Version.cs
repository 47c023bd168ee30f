/*
 * Fetches a remote data.json into the launcher's root folder and decides whether the launcher or
 * the patch needs updating. checkForUpdates locks the Play and Fix buttons and starts an
 * asynchronous download. When the download completes, the JSON is parsed and passed to the
 * launcher check. If the launcher is current, the patch check runs next, and it re-enables the
 * buttons only when both are current.
 */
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
        /// <summary>
        /// Set only by the form constructor, and it must be a Form1, because the methods below cast
        /// it to reach the progress bar and buttons.
        /// </summary>
        Form calledFromForm;

        public Version()
        {

        }

        public Version(Form form)
        {
            this.calledFromForm = form;
        }

        /// <summary>
        /// Resets progress and disables Play and Fix before the check starts, so nothing can be
        /// launched mid-check. Only the up-to-date branch turns them back on.
        /// </summary>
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
            // Returns at once, and the result is handled in dataDownloadCompleted. Any existing
            // data.json at that path is overwritten.
            webClient.DownloadFileAsync(new Uri(Constants.githubPath + "/data.json"), Constants.rootPath + "/data.json");

        }

        private void dataDownloadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The checks run in order (error, then cancel, then missing file), and each one stops
            // the check with the buttons still disabled.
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
            JObject data;
            using (StreamReader file = File.OpenText(Constants.rootPath + "/data.json"))
            using (JsonTextReader reader = new JsonTextReader(file))
            {
                // The cast requires the top-level JSON to be an object.
                data = (JObject)JObject.ReadFrom(reader);
                reader.Close();
                checkLauncherVersion(data);
            }
        }



        private void checkLauncherVersion(JObject data)
        {
            // A newer launcher takes precedence, so the patch version is not checked in that
            // branch. For example, "2.0" against "1.9" compares 2 with 1, which is positive, so
            // the updater runs.
            if (compareVersions((String)data["info"]["launcher_version"], Settings.Default.LAUNCHER_VERSION) > 0)
            {
                MessageBox.Show("There's an update for this launcher,  please wait for the download to begin.");
                LauncherUpdater updater = new LauncherUpdater(calledFromForm, data);
                updater.Show();
                updater.downloadFiles();
   
            }
            else
            {
                checkPatchVersion(data);
            }
        }

        private void checkPatchVersion(JObject data)
        {
            if (compareVersions((String)data["info"]["patch_version"], Settings.Default.PATCH_VERSION) > 0)
            {
                MessageBox.Show("There's an update for this patch,  please wait for the download to begin.");
                Downloader downloader = new Downloader(data, calledFromForm );
                downloader.DownloadAllFiles();

            }
            else
            {
                // data.json is deleted only here, because the update branches hand the parsed data
                // on instead.
                if (File.Exists(Constants.rootPath + "/data.json")) File.Delete(Constants.rootPath + "/data.json");
                ((Form1)calledFromForm).GetProgressBar().Value = 100;
                ((Form1)calledFromForm).GetPlayButton().Enabled = true;
                ((Form1)calledFromForm).GetFixButton().Enabled = true;
                MessageBox.Show("You files are updated.");

            }
        }

        // Compares the dot-separated parts as numbers, so "1.10" is above "1.9"; a part that is missing or not a number counts as -1, so "" (set by Fix) is below every version.
        private static int compareVersions(string a, string b)
        {
            string[] x = a.Split('.'), y = b.Split('.');
            for (int i = 0; i < Math.Max(x.Length, y.Length); i++)
            {
                int p, q;
                if (i >= x.Length || !int.TryParse(x[i], out p)) p = -1;
                if (i >= y.Length || !int.TryParse(y[i], out q)) q = -1;
                // For example, "1.2" against "1.2.0" reaches i=2 with p=-1 and q=0 and returns -1,
                // so "1.2" counts as lower.
                if (p != q) return p.CompareTo(q);
            }
            return 0;
        }

    }
}
