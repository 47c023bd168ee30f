/*
 * Reads a JSON manifest, keeps the entries whose path contains "Launcher", creates their local
 * folders up to three levels deep and queues their file paths. It then downloads the queued files
 * one at a time with WebClient, and each finished download starts the next. Progress is counted
 * per file and shown on the owning form, which must be a LauncherUpdater. When the queue is empty
 * it starts the updater named in the manifest's info section and exits the application. An error
 * or a cancellation stops the chain, and the rest of the queue stays unsent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.ComponentModel;
using L2J_Launcher.General;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Sentry;

namespace L2J_Launcher.Functionallity
{
    class LauncherDownloader
    {
        /// <summary>
        /// Both counters are doubles so their ratio is a fraction. For example, 3 received of 8
        /// total gives 0.375, and ShowProgress turns that into 37 after the int cast.
        /// </summary>
        private double totalProgress;
        private double receivedProgress;
        private Queue<string> filesToDownload;
        /// <summary>
        /// Receives each path at the moment its download starts, in queue order.
        /// </summary>
        private Queue<string> filesLocal;
        private JObject data;
        private Form calledFromForm;

        /// <summary>
        /// Sets up empty queues and zero counters; the public constructor chains here and then adds
        /// the form.
        /// </summary>
        private LauncherDownloader(JObject data)
        {
            this.data = data;
            receivedProgress = 0;
            totalProgress = 0;
            calledFromForm = null;
            filesToDownload = new Queue<string>();
            filesLocal = new Queue<string>();
        }

        /// <summary>
        /// ShowProgress casts this form to LauncherUpdater, so any other form type fails on the
        /// first completed download.
        /// </summary>
        public LauncherDownloader(JObject data, Form form) : this(data)
        {
            this.calledFromForm = form;
        }

        public void DownloadAllFiles()
        {

            // Entries of the dynamic copy are enumerated as key/value pairs, and each Value holds
            // the type, the path and, for folders, the items.
            dynamic filesCheck = JsonConvert.DeserializeObject(data.ToString());

            // The root has to exist before any folder below it is created by concatenation.
            if (!Directory.Exists(Constants.launcherRootPath))
            {
                Directory.CreateDirectory(Constants.launcherRootPath);
            }

            // Entries with no path key are skipped by the null check below.
            foreach (var fileGroup in filesCheck)
            {
                // Only get launcher directories and files here 
                if (fileGroup.Value["path"] != null && fileGroup.Value["path"].ToString().Contains("Launcher"))
                {
                    // The same relative path is later appended both to the download URL base and
                    // to the local root.
                    if (fileGroup.Value["type"].ToString().Equals("file"))
                    {
                        filesToDownload.Enqueue(fileGroup.Value["path"].ToString());
                        continue;
                    }

                    if (fileGroup.Value["type"].ToString().Equals("folder"))
                    {
                        if (!Directory.Exists(Constants.launcherRootPath + fileGroup.Value["path"].ToString()))
                            {
                                Directory.CreateDirectory(Constants.launcherRootPath + fileGroup.Value["path"].ToString());
                            }

                        // Nested items are re-parsed the same way as the top level, giving a
                        // second level of entries.
                        dynamic dataPart = JsonConvert.DeserializeObject(fileGroup.Value["items"].ToString());

                        foreach (var item in dataPart)
                        {
                            if (item.Value["type"].ToString().Equals("file"))
                            {
                                filesToDownload.Enqueue(item.Value["path"].ToString());
                                continue;
                            }

                            if (item.Value["type"].ToString().Equals("folder"))
                            {
                                if (!Directory.Exists(Constants.launcherRootPath + item.Value["path"].ToString()))
                                {
                                    Directory.CreateDirectory(Constants.launcherRootPath + item.Value["path"].ToString());
                                }

                                dynamic subPart = JsonConvert.DeserializeObject(item.Value["items"].ToString());

                                foreach (var subItem in subPart)
                                {
                                    if (subItem.Value["type"].ToString().Equals("file"))
                                    {
                                        filesToDownload.Enqueue(subItem.Value["path"].ToString());
                                        continue;
                                    }

                                    // At the third level only folders are created. Their items are
                                    // never read, so files nested deeper than this are not queued.
                                    if (subItem.Value["type"].ToString().Equals("folder"))
                                    {
                                        if (!Directory.Exists(Constants.launcherRootPath + subItem.Value["path"].ToString()))
                                        {
                                            Directory.CreateDirectory(Constants.launcherRootPath + subItem.Value["path"].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // If nothing was queued, the total stays 0 and downloadNextFile goes straight to
            // launching the updater.
            totalProgress = filesToDownload.Count;
            downloadNextFile();

           
        }

        /// <summary>
        /// Only one download runs at a time; the Completed handler calls this again to start the
        /// next.
        /// </summary>
        private void downloadNextFile()
        {

            // Jesti je este nieco v zasobniku na stiahnutie
            if (filesToDownload.Any())
            {
                String fileToDownload = filesToDownload.Dequeue();
                filesLocal.Enqueue(fileToDownload);
                // Each file gets its own WebClient with its own handlers.
                WebClient web = new WebClient();
                web.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                web.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                // The target folder must already exist, which the folder pass in DownloadAllFiles
                // provides for every folder listed in the manifest.
                web.DownloadFileAsync(new Uri(Constants.launcherPath +  fileToDownload), Constants.launcherRootPath + fileToDownload);
                return;
            }

            // downloadnutie vsetkych suborov v zasobniku, spusti updater a exitne aplikaciu
            MessageBox.Show("The launcher updated successfully");
            // The updater path is taken relative to rootPath, not to the launcher root.
            Process.Start(Constants.rootPath + data["info"]["updater_path"].ToString());
            Application.Exit();
        }

        void Completed(object sender, AsyncCompletedEventArgs e)
        {

            // Returning here skips the counter and the next download, so the chain ends at the
            // failed file.
            if (e.Error != null)
            {
                // The exception is sent to Sentry through the shared client in Constants.
                Constants.raven.CaptureException(e.Error);

                MessageBox.Show(e.Error.ToString() + " Message: " + e.Error.Message);
                return;
            }

            if (e.Cancelled)
            {
                Constants.raven.CaptureMessage("Launcher download cancelled : " + e.Cancelled);
                MessageBox.Show("Cancelled..");
                return;
            }


            // Counts only successful files, so the bar reaches 100 only when all files finish.
            receivedProgress++;
            ShowProgress();
            downloadNextFile();

        }

        /// <summary>
        /// Byte-level progress is ignored, and the bar moves only once per completed file.
        /// </summary>
        void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        //Show progress 
        public void ShowProgress()
        {
            ((LauncherUpdater)calledFromForm).GetProgressBar().Value = (int)((receivedProgress / totalProgress) * 100);
            ((LauncherUpdater)calledFromForm).GetProgressBarLabel().Text = (int)((receivedProgress / totalProgress) * 100) + "%"; 
        }

        /// <summary>
        /// Runs a hidden cmd that waits 4 seconds, deletes currentPath, waits 2 seconds, moves
        /// tempFilePath to newPath and starts it from its own folder.
        /// </summary>
        private void UpdateApplication(string tempFilePath, string currentPath, string newPath)
        {
            const string CMD_COMMAND = ""
                + "/C choice /C Y /N /D Y /T 4 & Del /F /Q \"{0}\"" //Waiting for the application to close
                + " & choice /C Y /N /D Y /T 2 & Move /Y \"{1}\" \"{2}\""
                + " & Start \"\" /D \"{3}\" \"{4}\" {5}"
            ;

            ProcessStartInfo info = new ProcessStartInfo();
            // {0} is the current file, {1} the temp file, {2} the new path, {3} and {4} its folder
            // and file name, and {5} the arguments, left empty here.
            info.Arguments = string.Format(CMD_COMMAND, currentPath, tempFilePath, newPath, Path.GetDirectoryName(newPath), Path.GetFileName(newPath), string.Empty);
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.FileName = "cmd.exe";
            Process.Start(info);
        }
    }
}
