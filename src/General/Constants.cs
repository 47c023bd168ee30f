/*
 * Holds the install root, the server base URLs and a Sentry client, all taken from application
 * settings; the fields are writable, so tests can point them elsewhere.
 */
using System.Windows.Forms;
using L2J_Launcher.Properties;
using Sentry;

namespace L2J_Launcher.General
{
    static class Constants
    {
        public static string rootPath = Application.StartupPath;
        public static string githubPath = Settings.Default.FILES_URL;
        public static string launcherPath = Settings.Default.FILES_URL;
        public static string launcherRootPath = rootPath + "/LauncherUpdate";
        public static SentryClient raven = new SentryClient(new SentryOptions { Dsn = Settings.Default.SENTRY_DSN });
    }
}
