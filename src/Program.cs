/*
 * Starts a single-instance Windows Forms app that shows SettingsForm. It reads the socket server
 * address from the config connection strings, then uses a named mutex so a second instance exits
 * at once. It registers the executable to run at the current user's logon. After the form's
 * message loop ends, it relaunches the executable if RestartAfterExit was set. OnApplicationExit
 * clears _IsRunning and ends the process with code 0.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NLog;

namespace SoundAgent
{
    internal static class Program
    {
        /// <summary>
        /// The Global\ prefix makes the mutex visible across all user sessions.
        /// </summary>
        private const string AppId = "Global\\937055E4-0C7A-4BC7-8CDA-51C5A330CD59";
        /// <summary>
        /// Volatile so that any thread reading it sees the false written by OnApplicationExit.
        /// </summary>
        public static volatile bool _IsRunning = true;
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();

        public static string SocketServerAddress { get; private set; }
        public static bool RestartAfterExit = false;

        [STAThread]
        private static void Main()
        {
            // A missing entry gives an empty address, not null.
            SocketServerAddress = ConfigurationManager.ConnectionStrings["SocketServerAddress"]?.ConnectionString ?? string.Empty;

            using (var mutex = new Mutex(false, AppId))
            {
                // A zero timeout tests without blocking; false means another process holds the
                // mutex.
                if (!mutex.WaitOne(0, false))
                {
                    Application.Exit();
                    return;
                }

                try
                {
                    SetupAutostart();
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                }
                catch (Exception ex)
                {
                    _Logger.Fatal($"App critical error: {ex}");

                    Application.Exit();
                    Application.DoEvents();
                    // The process ends here, so Application.Run is never reached after a startup
                    // failure.
                    Environment.Exit(1);
                }

                Application.Run(new SettingsForm());
            }

            if (RestartAfterExit)
            {
                RestartApp();
            }
        }

        private static void RestartApp()
        {
            Process.Start(Assembly.GetExecutingAssembly().Location);
        }

        private static void SetupAutostart()
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true))
            {
                // Registration is skipped if the Run key can't be opened, and the value is
                // rewritten on every start.
                rk?.SetValue("SoundAgent", GetStartupLinkPath());
            }
        }

        public static string GetStartupLinkPath()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        public static void OnApplicationExit()
        {
            _IsRunning = false;
            _Logger.Debug("App closed for update");

            Application.Exit();
            Application.DoEvents();
            // This ends the process at once, so Main's restart check never runs on this path.
            Environment.Exit(0);
        }
    }
}
