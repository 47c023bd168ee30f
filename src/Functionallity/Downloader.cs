/*
 * Brings the local install in line with a JSON manifest by downloading each listed file, one at a
 * time, from a remote base path into the root folder. DownloadAllFiles walks the manifest up to
 * three levels deep, creating folders and queueing the file paths that pass IsWithinRoot, then
 * starts the chain. Each asynchronous download's Completed handler either requeues a failed or
 * cancelled file or counts it and updates the progress UI, then calls downloadNextFile again, so
 * only one transfer runs at a time. When the queue empties, the form's buttons are re-enabled and
 * the manifest's patch version is saved to settings.
 */
using L2J_Launcher.General;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sentry;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace L2J_Launcher.Functionallity
{
    class Downloader
    {
        /// <summary>
        /// Counts downloads that finished without error; a double so ShowProgress divides without
        /// integer truncation.
        /// </summary>
        private double receivedProgress;
        private Queue<string> filesToDownload;
        private JObject data;
        /// <summary>
        /// Set once to the number of files queued by the walk, so requeued files do not raise it.
        /// </summary>
        private double totalProgress;
        /// <summary>
        /// Cast to Form1 by ShowProgress and by the finishing branch, so those paths need the
        /// two-argument constructor given a Form1.
        /// </summary>
        private Form calledFromForm;
        private WebClient webClient;
        /// <summary>
        /// Path of the download in flight, which Completed puts back on the queue if it fails or is
        /// cancelled.
        /// </summary>
        private string previousfile;

        public Downloader(JObject data)
        {
            this.data = data;
            receivedProgress = 0;
            totalProgress = 0;
            calledFromForm = null;
            filesToDownload = new Queue<string>();
        }

        public Downloader(JObject data, Form form) : this(data)
        {
            this.calledFromForm = form;
        }

        public void DownloadAllFiles()
        {
            // The manifest is re-parsed as dynamic; iterating it yields properties whose Value is
            // an entry holding path, type and, for folders, items.
            dynamic files = JsonConvert.DeserializeObject(data.ToString());
            foreach (dynamic key in files)
            {
                // Entries without a path, or whose path contains Launcher anywhere, are skipped;
                // the Launcher check applies only at this top level.
                if (key.Value["path"] != null && !key.Value["path"].ToString().Contains("Launcher"))
                {
                    if (key.Value["type"].ToString().Equals("file"))
                    {
                        if (IsWithinRoot(key.Value["path"].ToString()))
                        {
                            filesToDownload.Enqueue(key.Value["path"].ToString());
                        }
                    }
                    else if (key.Value["type"].ToString().Equals("folder"))
                    {
                        // Paths are appended to rootPath as they stand, with no separator inserted
                        // between them.
                        if (IsWithinRoot(key.Value["path"].ToString()) && !Directory.Exists(Constants.rootPath + key.Value["path"].ToString()))
                        {
                            Directory.CreateDirectory(Constants.rootPath + key.Value["path"].ToString());
                        }

                        // Second level: the folder's items are parsed and handled like the
                        // top-level entries, minus the Launcher check.
                        dynamic assets = JsonConvert.DeserializeObject(key.Value["items"].ToString());
                        foreach (dynamic asset in assets)
                        {
                            if (asset.Value["type"].ToString().Equals("file"))
                            {
                                if (IsWithinRoot(asset.Value["path"].ToString()))
                                {
                                    filesToDownload.Enqueue(asset.Value["path"].ToString());
                                }
                            }
                            else if (asset.Value["type"].ToString().Equals("folder"))
                            {
                                if (IsWithinRoot(asset.Value["path"].ToString()) && !Directory.Exists(Constants.rootPath + asset.Value["path"].ToString()))
                                {
                                    Directory.CreateDirectory(Constants.rootPath + asset.Value["path"].ToString());
                                }

                                dynamic subAssets = JsonConvert.DeserializeObject(asset.Value["items"].ToString());
                                foreach (dynamic subAsset in subAssets)
                                {
                                    if (subAsset.Value["type"].ToString().Equals("file"))
                                    {
                                        if (IsWithinRoot(subAsset.Value["path"].ToString()))
                                        {
                                            filesToDownload.Enqueue(subAsset.Value["path"].ToString());
                                        }
                                    }
                                    else if (subAsset.Value["type"].ToString().Equals("folder"))
                                    {
                                        // At the third level folders are only created; their items
                                        // are not walked, so files nested deeper are never queued.
                                        if (IsWithinRoot(subAsset.Value["path"].ToString()) && !Directory.Exists(Constants.rootPath + subAsset.Value["path"].ToString()))
                                        {
                                            Directory.CreateDirectory(Constants.rootPath + subAsset.Value["path"].ToString());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // If nothing was queued, downloadNextFile goes straight to the finishing branch.
            totalProgress = filesToDownload.Count;
            downloadNextFile();
        }

        private void downloadNextFile()
        {
            // Runs on every call, so any process named l2 is ended before each download and once
            // more at the end.
            foreach (Process process in Process.GetProcessesByName("l2"))
            {
                process.Kill();
            }

            if (filesToDownload.Any())
            {
                string fileSourcePath = filesToDownload.Dequeue();
                previousfile = fileSourcePath;
                // A new WebClient per file; the next download starts only from Completed, which
                // keeps transfers sequential.
                webClient = new WebClient();
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(Completed);
                webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                webClient.DownloadFileAsync(new Uri(Constants.githubPath + fileSourcePath), Constants.rootPath + fileSourcePath);
            }
            else
            {
                // The file at rootPath plus /data.json is removed once the queue is empty.
                if (File.Exists(Constants.rootPath + "/data.json"))
                {
                    File.Delete(Constants.rootPath + "/data.json");
                }
                MessageBox.Show("Your files updated successfully.");
                ((Form1)calledFromForm).GetPlayButton().Text = "Play Now";
                ((Form1)calledFromForm).GetPlayButton().Enabled = true;
                ((Form1)calledFromForm).GetFixButton().Enabled = true;

                // Reached only after the queue drains, so a run that stops early leaves the
                // previously stored version in settings.
                Properties.Settings.Default.PATCH_VERSION = data["info"]["patch_version"].ToString();
                Properties.Settings.Default.Save();
            }
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            if(e.Error != null)
            {
                Constants.raven.CaptureException(e.Error);
                MessageBox.Show(e.Error.ToString() + " Message: "+e.Error.Message + " ***FILE***" + previousfile);
                // The failed path goes to the back of the queue and is retried after the remaining
                // files; receivedProgress is not raised.
                filesToDownload.Enqueue(previousfile);
                downloadNextFile();
                
            }
            else if(e.Cancelled)
            {
                Constants.raven.CaptureMessage("Download patch cancelled : " + e.Cancelled.ToString());
                MessageBox.Show("Cancelled..");
                filesToDownload.Enqueue(previousfile);
                downloadNextFile();
            }
            else
            {
                // Only this branch counts a file, so the bar reflects successful downloads alone.
                receivedProgress++;
                ShowProgress();
                downloadNextFile();
            }
            
        }

        /// <summary>
        /// Byte-level progress is ignored, so the bar moves per whole file rather than per byte.
        /// </summary>
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        private static bool IsWithinRoot(string relativePath)
        {
            if (relativePath == null)
            {
                return false;
            }
            // Rejects a path when any segment, split on slash or backslash, is two or more
            // characters made only of spaces and dots: sys/../x fails on "..", while a/./b passes
            // since "." is one character; empty segments also pass.
            foreach (string segment in relativePath.Split('/', '\\'))
            {
                if (segment.Length > 1 && segment.Trim(' ', '.').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Percent is completed over total times 100, truncated: 3 of 8 files gives 37.5, shown as
        /// 37. It is only called after a success, so totalProgress is at least 1.
        /// </summary>
        public void ShowProgress()
        {
            ((Form1)calledFromForm).GetProgressBar().Value = (int)((receivedProgress / totalProgress) * 100);
            ((Form1)calledFromForm).GetPlayButton().Text = "Play Now (" + ((int)((receivedProgress / totalProgress) * 100)) + "%)";
        }
    }
}
