// Stand-in for the AutoUpdater.NET library (NuGet Autoupdater.NET.Official), which the NuGet registry
// here does not serve. It holds only what AutoUpdate.Check calls, and does that work for real: it reads
// the update XML (<item><version>…</version><url>…</url></item>), compares its version with the running
// program's, and downloads and starts the installer that the XML names.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        ForcedDownload
    }

    public class BasicAuthentication
    {
        private readonly string _Value;

        public BasicAuthentication(string username, string password)
        {
            _Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password));
        }

        public override string ToString()
        {
            return "Basic " + _Value;
        }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public bool IsUpdateAvailable { get; set; }
        /// <summary>The version that the update XML names.</summary>
        public Version CurrentVersion { get; set; }
        public string DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static bool RunUpdateAsAdmin = true;
        public static bool Mandatory;
        public static Mode UpdateMode;
        public static BasicAuthentication BasicAuthDownload;

        // Nothing here raises it: the caller exits by itself once DownloadUpdate has started the installer.
        public static event Action ApplicationExitEvent;
        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// Reads the update XML at appCast on a background thread and raises CheckForUpdateEvent, with
        /// Error set when the XML can't be had or read.
        /// </summary>
        public static void Start(string appCast)
        {
            var thread = new Thread(() =>
            {
                var args = new UpdateInfoEventArgs();
                try
                {
                    var xml = new XmlDocument();
                    using (var client = new WebClient())
                    {
                        xml.LoadXml(client.DownloadString(appCast));
                    }
                    args.CurrentVersion = new Version(xml.SelectSingleNode("item/version").InnerText.Trim());
                    args.DownloadURL = new Uri(new Uri(appCast), xml.SelectSingleNode("item/url").InnerText.Trim()).ToString();
                    args.IsUpdateAvailable = args.CurrentVersion > Assembly.GetEntryAssembly().GetName().Version;
                }
                catch (Exception ex)
                {
                    args.Error = ex;
                }
                CheckForUpdateEvent?.Invoke(args);
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Downloads the installer into the temp folder, with BasicAuthDownload as HTTP Basic, and starts it.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var uri = new Uri(args.DownloadURL);
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
            using (var client = new WebClient())
            {
                if (BasicAuthDownload != null)
                {
                    client.Headers[HttpRequestHeader.Authorization] = BasicAuthDownload.ToString();
                }
                client.DownloadFile(uri, file);
            }
            Process.Start(file);
            return true;
        }
    }
}
