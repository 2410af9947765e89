/*
 * Two update routines driven by app settings, each returning early when its URL setting is empty.
 * AutoUpdate.Check configures AutoUpdaterDotNET with optional basic-auth download credentials,
 * hooks the program's exit routine, and registers a handler that downloads a found update on a
 * separate STA thread and then shuts the application down. AutoUpdateSounds.Worker snapshots the
 * local sound folder by file name and byte length. It then fetches an HTML directory listing on a
 * background task and passes both maps to CheckAndUpdateFiles. That method downloads every listed
 * file that is missing locally or whose size text differs.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdaterDotNET;
using HtmlAgilityPack;
using NLog;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;

namespace SoundAgent.Logic
{
    internal static class AutoUpdate
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
        public static void Check()
        {
            AutoUpdater.RunUpdateAsAdmin = false;

            AutoUpdater.Mandatory = true;
            AutoUpdater.UpdateMode = Mode.ForcedDownload;

            // AutoUpdateAuthDownload is read as "user:password" and split on every ':'. Only
            // exactly two parts set credentials, so "u:p" gives user u and password p, while a
            // value with a second colon leaves BasicAuthDownload unset.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AutoUpdateAuthDownload"]))
            {
                string authDownload = ConfigurationManager.AppSettings["AutoUpdateAuthDownload"];
                char delimiter = ':';
                string[] result = authDownload.Split(delimiter);
                if(result.Length == 2)
                {
                    // Only the user part is written to the log.
                    _Logger.Debug("Auth download update: " + result[0]);
                    AutoUpdater.BasicAuthDownload = new BasicAuthentication(result[0], result[1]);
                }
            }

            // An empty or missing AutoUpdateUrl leaves url empty, and the method then returns
            // before any handler is attached, so no update check happens.
            string url = @"";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AutoUpdateUrl"]))
            {
                url = ConfigurationManager.AppSettings["AutoUpdateUrl"];
            }

            if (string.IsNullOrEmpty(url))
                return;

            // Routes the library's exit request to the program's own exit routine.
            AutoUpdater.ApplicationExitEvent += Program.OnApplicationExit;

            AutoUpdater.CheckForUpdateEvent += new AutoUpdater.CheckForUpdateEventHandler(args =>
            {
                // Check errors and the no-update case are dropped here without logging.
                if (args.Error == null && args.IsUpdateAvailable)
                {
                    _Logger.Info("Найдено обновление {0}. Запуск в отдельном потоке.", args.CurrentVersion);
                    // The download runs on its own thread so the check callback returns at once.
                    // If DownloadUpdate reports that the installer started, the application is
                    // shut down from that thread; any exception is only logged and the application
                    // keeps running.
                    Thread updateThread = new Thread(() =>
                    {
                        try
                        {
                            if (AutoUpdater.DownloadUpdate(args))
                            {
                                _Logger.Debug("Инсталлятор запущен. Завершаем работу приложения.");
                                Program.OnApplicationExit();
                            }
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(ex, "Ошибка при запуске обновления в потоке");
                        }
                    });
                    // The apartment state has to be set before Start, since it cannot be changed
                    // once the thread runs; STA is the apartment WinForms UI requires.
                    updateThread.SetApartmentState(ApartmentState.STA);
                    updateThread.Start();
                }
            });

            // Starts the check against the configured URL; its outcome reaches the handler
            // registered above.
            AutoUpdater.Start(url);
        }
    }

    public class AutoUpdateSounds
    {
        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Reads the local folder synchronously, then fetches and parses the remote listing on a
        /// thread-pool task, so the call returns before any download finishes.
        /// </summary>
        public static void Worker()
        {
            // The folder is the "sound" subfolder beside the executing assembly;
            // Directory.GetFiles runs outside the task's try, so a missing folder throws to the
            // caller.
            string executingAssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string localPath = Path.Combine(executingAssemblyFolder, "sound");
            string urlSounds = "";
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["AutoUpdateSoundUrl"]))
            {
                urlSounds = ConfigurationManager.AppSettings["AutoUpdateSoundUrl"];
            }
            if (urlSounds == "")
                return;

            // Both maps go from file name to size text: local values are byte lengths in decimal,
            // remote values are tokens taken from the listing.
            Dictionary<string, string> localFiles = new Dictionary<string, string>();
            Dictionary<string, string> remoteFiles = new Dictionary<string, string>();

            // Получаем локальные файлы
            string[] files = Directory.GetFiles(localPath);
            foreach (string file in files)
            {
                FileInfo fileInfo = new FileInfo(file);
                localFiles.Add(fileInfo.Name, fileInfo.Length.ToString());
            }

            // Any exception while fetching or parsing the listing is logged and ends this pass
            // before any file is downloaded.
            var loadingTask = new Task(() =>
            {
                try
                {
                    // Подключение к Web-серверу для получения списка файлов
                    using (HttpWebResponse serverResponse = (HttpWebResponse)HttpWebRequest.Create(urlSounds).GetResponse())
                    {
                        StreamReader reader = new StreamReader(serverResponse.GetResponseStream());
                        string response = reader.ReadToEnd();
                        HtmlDocument doc = new HtmlDocument();
                        doc.LoadHtml(response);
                        IEnumerable<HtmlNode> links = doc.DocumentNode.Descendants("a");
                        foreach (HtmlNode anchor in links)
                        {
                            string url = anchor.GetAttributeValue("href", "");
                            // Only hrefs with no '/' or '\' count as files of this folder, so
                            // "beep.wav" is kept while "../", "sub/" and absolute URLs are
                            // skipped.
                            if (url.IndexOfAny(new[] { '/', '\\' }) == -1)
                            {
                                // The size is the last space-separated token of the text node
                                // after the link: sibling text "  12:00   5120 " trims and splits
                                // to give "5120". An anchor with no following sibling throws, as
                                // does a repeated href in remoteFiles.Add, and either one ends the
                                // pass.
                                string[] sizeSplitted = anchor.NextSibling.InnerText.Trim().Split(' ');
                                string sizeString = sizeSplitted[sizeSplitted.Length - 1];

                                remoteFiles.Add(url, sizeString);
                            }
                        }

                        // Runs only after the whole listing is parsed, while the response is still
                        // open.
                        CheckAndUpdateFiles(localFiles, localPath, remoteFiles, urlSounds);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("Error check sound updates: " + ex.Message);
                }
                return;
            });
            loadingTask.Start();
        }

        /// <summary>
        /// Downloads each remote entry whose name is missing locally or whose size text differs,
        /// compared as strings. A listed "5120" therefore matches a 5120-byte file, but "5K" never
        /// would. Local files absent from the listing are left untouched, and each failed download
        /// is logged without stopping the rest.
        /// </summary>
        public static void CheckAndUpdateFiles(Dictionary<string, string> localFiles, string localFolder, Dictionary<string, string> remoteFiles, string remoteUrl)
        {
            foreach (var remoteFile in remoteFiles)
            {
                bool needDownload = true;
                string localSize;
                if (localFiles.ContainsKey(remoteFile.Key) && localFiles.TryGetValue(remoteFile.Key, out localSize) && localSize == remoteFile.Value)
                {
                    needDownload = false;
                }

                if (needDownload)
                {
                    try
                    {
                        _Logger.Info("Downloading new sound file: " + remoteFile.Key);
                        // Подключение к Web-серверу для получения файла
                        using (HttpWebResponse serverResponse = (HttpWebResponse)HttpWebRequest.Create(Path.Combine(remoteUrl, remoteFile.Key)).GetResponse())
                        using (Stream serverStream = serverResponse.GetResponseStream())
                        {
                            // Сохранение файла
                            using (FileStream fileStream = File.Create(Path.Combine(localFolder, remoteFile.Key)))
                            {
                                serverStream.CopyTo(fileStream);
                            }
                        }
                        _Logger.Info("Successfully updated sound file: " + remoteFile.Key);
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Failed to download sound file " + remoteFile.Key + ": " + ex.Message);
                    }
                }
            }
        }
    }
}
