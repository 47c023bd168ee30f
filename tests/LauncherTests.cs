/*
 * Tests the launcher end to end. Each test writes a data.json and game files into a temporary
 * folder that a background HttpListener serves, and points Constants at that server and at a
 * temporary install root. It then runs the real Form1 on one shared STA thread until a condition
 * holds. Serve records every requested URL path, and Run closes each message box it meets and adds
 * it to boxes. The asserts then check which files landed under root and which paths were fetched.
 * Dispose closes the listener and deletes both folders.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using L2J_Launcher.General;
using L2J_Launcher.Properties;
using Xunit;

namespace L2J_Launcher.Tests
{
    // Each test serves a temporary folder over HTTP on 127.0.0.1 and runs the real Form1 on an STA thread.
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// A brace-less fragment of entries, each with a path and a type, where folders nest their
        /// children under items; tests splice it into the data.json object next to info.
        /// </summary>
        private const string GameTree = "'top': {'path': '/top.txt', 'type': 'file'}, 'system': {'path': '/system', 'type': 'folder', 'items': {"
            + "'ini': {'path': '/system/l2.ini', 'type': 'file'}, 'data': {'path': '/system/data', 'type': 'folder', 'items': {"
            + "'dat': {'path': '/system/data/item.dat', 'type': 'file'}}}}}";
        /// <summary>
        /// Every file path in GameTree; Publish writes each one with its own path as content, so a
        /// downloaded file shows where it came from.
        /// </summary>
        private static readonly string[] GameFiles = { "/top.txt", "/system/l2.ini", "/system/data/item.dat" };

        // Under Mono, WebClient's completions reach only the first thread that ran WinForms: every test runs on this one.
        private static readonly BlockingCollection<Action> formThread = StartFormThread();
        /// <summary>
        /// The folder the HTTP server serves, as opposed to root, which stands in for the
        /// launcher's install folder.
        /// </summary>
        private readonly string server = NewFolder();
        private readonly string root = NewFolder();
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Filled by the Serve thread under a lock and read by the asserts after Run has returned.
        /// </summary>
        private readonly List<string> requested = new List<string>();
        private readonly List<Form> boxes = new List<Form>();
        /// <summary>
        /// Set on every timer tick in Run, so it ends up true only if the deadline passed before
        /// done held.
        /// </summary>
        private bool timedOut;

        public LauncherTests()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped right away so
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string address = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(address + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            // These static fields are shared, so each test overwrites all of them before any Form1
            // reads them.
            Constants.rootPath = root;
            Constants.githubPath = Constants.launcherPath = address;
            Constants.launcherRootPath = root + "/LauncherUpdate";
        }

        public void Dispose()
        {
            // Closing the listener makes the blocked GetContext throw, which ends the Serve loop.
            listener.Close();
            Directory.Delete(server, true);
            Directory.Delete(root, true);
        }

        [Fact]
        public void PatchUpdateDownloadsEveryGameFileAndSavesTheVersion()
        {
            // The stored version differs from the published 1.10, so the run lasts until the
            // update has saved the new value.
            Settings.Default.PATCH_VERSION = "1.9";
            // Adds an entry under /Launcher and one whose path climbs out with /../; the asserts
            // below expect neither to be requested or written under root.
            Publish("{'info': {'launcher_version': '1.0', 'patch_version': '1.10'}, " + GameTree + ", "
                + "'launcher': {'path': '/Launcher/L2J_Launcher.exe', 'type': 'file'}, 'escape': {'path': '/../escaped.txt', 'type': 'file'}}",
                GameFiles.Concat(new[] { "/Launcher/L2J_Launcher.exe", "/escaped.txt" }).ToArray());

            Form1 form = Run(f => Settings.Default.PATCH_VERSION == "1.10");

            Assert.Equal("/system/data/item.dat", File.ReadAllText(root + "/system/data/item.dat"));
            Assert.True(File.Exists(root + "/top.txt") && File.Exists(root + "/system/l2.ini"));
            Assert.False(File.Exists(root + "/Launcher/L2J_Launcher.exe") || File.Exists(root + "/../escaped.txt"));
            Assert.DoesNotContain("/Launcher/L2J_Launcher.exe", requested);
            Assert.DoesNotContain("/escaped.txt", requested);
            Assert.Equal("Play Now", form.GetPlayButton().Text);
            Assert.True(form.GetPlayButton().Enabled);
            // The downloaded data.json must not be left in the install folder.
            Assert.False(File.Exists(root + "/data.json"));
        }

        [Fact]
        public void UpToDateFetchesOnlyDataJson()
        {
            Settings.Default.PATCH_VERSION = "2";
            Publish("{'info': {'launcher_version': '1.0', 'patch_version': '2'}, " + GameTree + "}", GameFiles);

            // A progress value of 100 is taken as the sign that the check has finished.
            Form1 form = Run(f => f.GetProgressBar().Value == 100);

            Assert.Equal(new[] { "/data.json" }, requested);
            Assert.True(form.GetPlayButton().Enabled && form.GetFixButton().Enabled);
            // Exactly one message box was shown and closed during the run.
            Assert.Single(boxes);
            Assert.False(File.Exists(root + "/data.json"));
        }

        [Fact]
        public void PlayStartsTheGameClient()
        {
            Settings.Default.PATCH_VERSION = "2";
            Publish("{'info': {'launcher_version': '1.0', 'patch_version': '2'}}");
            // The fake client is a shell script that writes the played marker, so the test can see
            // that Play started it.
            WriteScript("/system/l2.exe", root + "/played");

            RunAndClick(f => f.GetPlayButton(), () => File.Exists(root + "/played"));
        }

        [Fact]
        public void FixDownloadsEveryFileAgain()
        {
            Settings.Default.PATCH_VERSION = "2";
            Publish("{'info': {'launcher_version': '1.0', 'patch_version': '2'}, " + GameTree + "}", GameFiles);

            RunAndClick(f => f.GetFixButton(), () => Settings.Default.PATCH_VERSION == "2");

            Assert.True(File.Exists(root + "/top.txt"));
            // One fetch comes from the check on load and a second from the check that Fix starts.
            Assert.Equal(2, requested.Count(path => path == "/data.json"));
        }

        [Fact]
        public void SelfUpdateFetchesTheLauncherStartsTheUpdaterAndExits()
        {
            Settings.Default.PATCH_VERSION = "2";
            // Set through the indexer, so no typed LAUNCHER_VERSION property is needed.
            Settings.Default["LAUNCHER_VERSION"] = "1.9";
            Publish("{'info': {'launcher_version': '1.10', 'patch_version': '2', 'updater_path': '/updater.sh'}, 'top': {'path': '/top.txt', 'type': 'file'}, "
                + "'launcher': {'path': '/Launcher', 'type': 'folder', 'items': {'exe': {'path': '/Launcher/L2J_Launcher.exe', 'type': 'file'}}}}",
                "/top.txt", "/Launcher/L2J_Launcher.exe");
            WriteScript("/updater.sh", root + "/updated");
            LauncherUpdater updater = null;

            // Only the launcher's own Application.Exit ends this run.
            Run(f =>
            {
                // Keeps the last updater seen, since it may be gone from OpenForms by the time the
                // run ends.
                updater = Application.OpenForms.OfType<LauncherUpdater>().FirstOrDefault() ?? updater;
                return false;
            });

            Assert.Equal("/Launcher/L2J_Launcher.exe", File.ReadAllText(Constants.launcherRootPath + "/Launcher/L2J_Launcher.exe"));
            Assert.Equal("100%", updater.GetProgressBarLabel().Text);
            Assert.DoesNotContain("/top.txt", requested);
            // The updater script runs as a separate process, so its marker is polled for up to
            // five seconds.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(root + "/updated"), 5000));
        }

        [Fact]
        public void FailedCheckShowsAnErrorAndKeepsTheButtonsDisabled()
        {
            // With no data.json published, the server answers its request with 404.
            Publish(null, "/top.txt");

            Form1 form = Run(f => boxes.Count == 1);

            Assert.Equal(new[] { "/data.json" }, requested);
            Assert.False(form.GetPlayButton().Enabled || form.GetFixButton().Enabled);
        }

        /// <summary>
        /// Starts a single background STA thread that runs queued actions one after another, for
        /// the whole life of the test process.
        /// </summary>
        private static BlockingCollection<Action> StartFormThread()
        {
            BlockingCollection<Action> work = new BlockingCollection<Action>();
            Thread thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                {
                    action();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        private static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(path);
            return path;
        }

        // Writes data.json (none when null) and each file (its own path as content) into the served folder.
        private void Publish(string data, params string[] files)
        {
            // A null data leaves data.json unpublished, so its request fails.
            if (data != null)
            {
                File.WriteAllText(server + "/data.json", data);
            }
            foreach (string file in files)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(server + file));
                File.WriteAllText(server + file, file);
            }
        }

        // Writes an executable shell script at rootPath + path that writes the marker file.
        private void WriteScript(string path, string marker)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(root + path));
            File.WriteAllText(root + path, "#!/bin/sh\necho started > '" + marker + "'\n");
            // The script gets execute permission, and waiting for chmod ensures this is done
            // before the launcher tries to run it.
            Process.Start("chmod", "+x '" + root + path + "'").WaitForExit();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Only the URL path is kept, so query strings play no part in recording or in file
                // lookup.
                string path = context.Request.Url.AbsolutePath;
                lock (requested)
                {
                    requested.Add(path);
                }
                // Paths map straight onto the served folder; any missing file gets a 404 with an
                // empty body.
                if (File.Exists(server + path))
                {
                    byte[] body = File.ReadAllBytes(server + path);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        // Runs Form1 until done holds with no message box open (each box is closed as it shows); fails after 30 seconds.
        private Form1 Run(Func<Form1, bool> done)
        {
            Form1 form = null;
            Exception error = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            formThread.Add(() =>
            {
                // A Windows Forms timer ticks on the form thread, so the handler can touch forms
                // without Invoke.
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                try
                {
                    form = new Form1();
                    DateTime end = DateTime.Now.AddSeconds(30);
                    timer.Tick += (s, e) =>
                    {
                        // Any open form whose type is not defined in the launcher assembly counts
                        // as a message box.
                        Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Assembly != typeof(Form1).Assembly);
                        if (box != null)
                        {
                            if (!boxes.Contains(box))
                            {
                                boxes.Add(box);
                            }
                            box.Close();
                        }
                        else if ((timedOut = DateTime.Now > end) || done(form))
                        {
                            form.Close();
                        }
                    };
                    timer.Start();
                    // Blocks until the tick handler closes the form; only after that does finally
                    // signal the waiting test.
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    error = e;
                }
                finally
                {
                    timer.Dispose();
                    finished.Set();
                }
            });
            // Any exception from the form thread is carried back here and fails the test on the
            // test thread.
            finished.WaitOne();
            Assert.Null(error);
            Assert.False(timedOut);
            return form;
        }

        // Runs Form1, clicks the button once it is enabled, and ends when done holds.
        private void RunAndClick(Func<Form1, Button> button, Func<bool> done)
        {
            bool clicked = false;
            Run(f =>
            {
                // The tick that clicks returns false, so done is first checked on a later tick,
                // after the click has taken effect.
                if (!clicked && button(f).Enabled)
                {
                    clicked = true;
                    button(f).PerformClick();
                    return false;
                }
                return clicked && done();
            });
        }
    }
}
