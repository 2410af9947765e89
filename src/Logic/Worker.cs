/*
 * Connects the agent to a socket server and plays a sound for each play command it receives. The
 * server's text replies go to OnReceivedSocketServer, which pulls out the JSON part and hands it
 * to PlayBeepSound. PlayBeepSound plays on a new thread, either by speaking the Synthesize text or
 * by playing a wav file. It finds that file by trying FileName (a downloaded URL or a name inside
 * the sound folder), then a fixed file for each known enum type, then sound/{Type}.wav, and it
 * checks each candidate against the sound folder. The constructor also starts a thread that calls
 * AutoUpdateSounds.Worker until the application exits, while Init must be called with the agent id
 * before any messages arrive.
 */
using AutoUpdaterDotNET;
using Newtonsoft.Json;
using NLog;
using System;
using System.IO;
using System.Media;
using System.Reflection;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Forms;
using SoundAgent.Models;

namespace SoundAgent.Logic
{
    /// <summary>
    /// Owns one socket client at a time and, when the first connect throws, a single retry thread.
    /// </summary>
    public class Worker
    {
        /// <summary>
        /// Set by Init and passed to every WebSocketClient that TryConnect creates.
        /// </summary>
        private string _AgentId;
        /// <summary>
        /// Non-null while the retry loop runs, which lets StartReconnectTimer refuse to start a
        /// second loop; the loop itself or Stop resets it to null.
        /// </summary>
        private Thread _ReconnectThread;
        private Thread _CheckFilesSound;
        /// <summary>
        /// Replaced on each TryConnect; null after a failed Init or after Stop.
        /// </summary>
        private WebSocketClient _SocketClient;
        /// <summary>
        /// Holds the last value reported by the client's eStatusConnected event and is false until
        /// the first report.
        /// </summary>
        private bool _StatusConnected;

        private static readonly Logger _Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Raised with null EventArgs after Init, on each status report and when the retry loop
        /// connects; subscribers read the state through IsConnected.
        /// </summary>
        public event EventHandler _ConnectionStateChanged;

        /// <summary>
        /// In seconds: the default 600 means one check every ten minutes. The field is static, so
        /// every Worker shares one value and any constructor may overwrite it from config.
        /// </summary>
        private static int _IntervalCheckSound = 60 * 10;

        /// <summary>
        /// Static and shared by all instances; ApplicationExit sets it and the sound-check loop
        /// reads it, both under _LockExit.
        /// </summary>
        private static bool _IsExit = false;
        private static object _LockExit = new object();

        public Worker()
        {
            // Читаем настройку из config файла
            if (!string.IsNullOrEmpty(System.Configuration.ConfigurationManager.AppSettings["IntervalCheckSounds"]))
            {
                // Пробуем распарсить интервал из config
                if (int.TryParse(System.Configuration.ConfigurationManager.AppSettings["IntervalCheckSounds"], out int value))
                {
                    // For example "30" gives a check every 30 seconds, while a missing or
                    // non-numeric value keeps the current setting.
                    _IntervalCheckSound = value;
                }
            }
            // Without this handler _IsExit is never set and the sound-check loop never ends.
            Application.ApplicationExit += ProcessExit;

            // A new Thread is a foreground thread by default, so this loop keeps the process alive
            // until ProcessExit runs.
            _CheckFilesSound = new Thread(TimerCheckSounds);
            _CheckFilesSound.Start();
        }

        public void ProcessExit(object sender, EventArgs e)
        {
            // The sound-check thread sees the flag within about one second, after its current
            // sleep or update call ends.
            lock (_LockExit)
            {
                _IsExit = true;
            }
        }

        private static bool CheckExitApp()
        {
            lock (_LockExit)
            {
                return _IsExit;
            }
        }

        /// <summary>
        /// Wakes every second and runs the update check on the first tick, because start is still
        /// MinValue, and then each time at least _IntervalCheckSound seconds have passed. With 600
        /// the checks run at about 1 s, 601 s, 1201 s and so on.
        /// </summary>
        private static void TimerCheckSounds()
        {
            DateTime start = DateTime.MinValue;

            while (!CheckExitApp())
            {
                Thread.Sleep(1000);

                if (start == DateTime.MinValue || ((DateTime.Now - start).TotalSeconds >= _IntervalCheckSound))
                {
                    // Set before the call, so the interval counts from the start of the previous
                    // check, and a failed check waits a full interval before it is tried again.
                    start = DateTime.Now;

                    try
                    {
                        // Проверяем обнавление библиотек работающих со звуком
                        AutoUpdateSounds.Worker();
                    }
                    catch (Exception ex)
                    {
                        // The error is only logged and the loop goes on.
                        _Logger.Error($"Check sound error: {ex} {ex.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from TryConnect discards the half-built client and starts the retry
        /// thread, and the state event fires on both paths so listeners see the first result.
        /// </summary>
        public void Init(string id)
        {
            _AgentId = id;
            try
            {
                TryConnect();
            }
            catch (Exception ex)
            {
                _Logger.Warn($"TryConnect other error {ex} {ex.Message}");
                _SocketClient?.StopProcess();
                _SocketClient = null;
                StartReconnectTimer();
            }

            _ConnectionStateChanged?.Invoke(this, null);
        }


        /// <summary>
        /// Builds a new client for the stored agent id on each call and forwards its status reports
        /// to _StatusConnected and the state event. StartReconnectTimer treats a thrown exception
        /// as a failed attempt.
        /// </summary>
        private void TryConnect()
        {
            _Logger.Debug("Try connect service");

            _SocketClient = new WebSocketClient(Program.SocketServerAddress, _AgentId, OnReceivedSocketServer);

            _SocketClient.eStatusConnected += (sender, e) =>
            {
                _StatusConnected = e;
                _ConnectionStateChanged?.Invoke(this, null);
            };
        }

        private void OnReceivedSocketServer(string message, Action<bool> result)
        {
            _Logger.Debug("Text receive: " + message);
            // A leading "0" marks a plain success reply that is answered with false, so any other
            // first character lets the JSON part be parsed.
            var status = message.Substring(0, 1); //0-слово success означает ок, 1-объект результата
            var start = message.IndexOf('{');
            var end = message.LastIndexOf('}');
            if (start != -1 && end != -1 && status != "0")
            {
                try
                {
                    // The length counts both braces: in "1{\"a\":1}" start is 1 and end is 7, so
                    // seven characters, the whole object, are taken.
                    var json = message.Substring(start, end - start + 1);
                    var obj = JsonConvert.DeserializeObject<PlaySoundMessage>(json);
                    _Logger.Debug($"Receive play sound command: {json}");
                    // The answer is true as soon as the playback thread is started. It does not
                    // mean the sound was found or played. A JSON error is logged and answered
                    // with false.
                    result.Invoke(PlayBeepSound(obj));
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Error json parse: {ex}");
                    result.Invoke(false);
                }
            }
            else
                result.Invoke(false);
        }

        /// <summary>
        /// Always returns true right after the thread starts, and all work and errors stay on that
        /// thread. Synthesize text takes precedence, so when it is set no file is looked up.
        /// </summary>
        public static bool PlayBeepSound(PlaySoundMessage message)
        {
            var thread = new Thread((_) =>
            {
                try
                {
                    if (!string.IsNullOrEmpty(message.Synthesize))
                    {
                        _Logger.Debug($"Try play speach synthesize: {message.Synthesize}");

                        using (var synthesizer = new SpeechSynthesizer())
                        {
                            //выбираем из голосов английский и лучше женский
                            var voices = synthesizer.GetInstalledVoices();
                            // Takes the first installed voice whose culture starts with "en" and
                            // whose gender is female; if none matches, the synthesizer keeps its
                            // default voice.
                            foreach (var voice in voices)
                            {
                                if (voice.VoiceInfo.Culture.Name.StartsWith("en") && voice.VoiceInfo.Gender == VoiceGender.Female)
                                {
                                    synthesizer.SelectVoice(voice.VoiceInfo.Name);
                                    break;
                                }
                            }

                            // Volume 100 is the top of the 0–100 range, and Rate -1 is a little
                            // slower than the default 0 on the -10 to 10 scale.
                            synthesizer.Volume = 100;
                            synthesizer.Rate = -1;
                            // Speak blocks this worker thread until the text has been spoken,
                            // after which the using block disposes the synthesizer.
                            synthesizer.Speak(message.Synthesize);
                        }
                        return;
                    }
                    // Either a full path or null when nothing suitable was found.
                    var file = GetSoundLocation(message);
                    if (file == null)
                    {
                        _Logger.Error($"Not found {JsonConvert.SerializeObject(message)}");
                        return;
                    }

                    _Logger.Debug($"Try play {message.Type} {file}");

                    var play = new SoundPlayer();
                    play.SoundLocation = file;
                    // Play returns at once and plays asynchronously, so the next log line marks
                    // the start of playback, not its end.
                    play.Play();

                    _Logger.Debug($"Start Play {message.Type} {file}");
                }
                catch (Exception ex)
                {
                    _Logger.Error($"Error play {ex}");
                }

            });
            thread.Start();
            return true;
        }

        /// <summary>
        /// Makes the relative path from GetBeepFileName absolute against the directory of the
        /// executing assembly.
        /// </summary>
        private static string GetSoundLocation(PlaySoundMessage message)
        {
            string fileName = GetBeepFileName(message);
            if (fileName == null)
                return null;
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }

        /// <summary>
        /// Precedence is FileName, then the enum type, then sound/{Type}.wav.
        /// </summary>
        private static string GetBeepFileName(PlaySoundMessage message)
        {
            // Если указан FileName - используем его (может быть URL или имя файла)
            if (!string.IsNullOrEmpty(message.FileName))
            {
                return ResolveFileName(message.FileName);
            }

            // Если TypeCode работает - используем enum
            if (Enum.TryParse(message.Type, true, out EnPlaySoundType type))
            {
                switch (type)
                {
                    case EnPlaySoundType.Delivery:
                        return CheckSoundFileExists("sound/delivery.wav");
                    case EnPlaySoundType.DeliverySelf:
                        return CheckSoundFileExists("sound/DeliverySelf.wav");
                    case EnPlaySoundType.Call:
                        return CheckSoundFileExists("sound/call.wav");
                    case EnPlaySoundType.CallCoffee:
                        return CheckSoundFileExists("sound/call_coffee.wav");
                    case EnPlaySoundType.CallScales:
                        return CheckSoundFileExists("sound/call_scales.wav");
                    case EnPlaySoundType.Bird:
                        return CheckSoundFileExists("sound/birds.wav");
                    case EnPlaySoundType.IceCream:
                        return CheckSoundFileExists("sound/IceCreame.wav");
                    case EnPlaySoundType.BarcodeError:
                        return CheckSoundFileExists("sound/barcode_error.wav");
                    case EnPlaySoundType.PaymentError:
                        return CheckSoundFileExists("sound/payment_error.wav");
                    case EnPlaySoundType.Kuku:
                        return CheckSoundFileExists("sound/kuku.wav");
                    case EnPlaySoundType.Inventory:
                        return CheckSoundFileExists("sound/inventory.wav");
                    case EnPlaySoundType.Bowl:
                        return CheckSoundFileExists("sound/bowl.wav");
                    case EnPlaySoundType.NewTask:
                        return CheckSoundFileExists("sound/new_task.wav");
                    case EnPlaySoundType.CoffeeDone:
                        return CheckSoundFileExists("sound/coffee_done.wav");
                    case EnPlaySoundType.AntiTheft:
                        return CheckSoundFileExists("sound/AntiTheft.wav");
                    case EnPlaySoundType.MarkingCode:
                        return CheckSoundFileExists("sound/MarkingCode.wav");
                    case EnPlaySoundType.CarArrived:
                        return CheckSoundFileExists("sound/CarArrived.wav");
                    case EnPlaySoundType.NotPayed:
                        return CheckSoundFileExists("sound/NotPayed.wav");
                    case EnPlaySoundType.Birthday1:
                        return CheckSoundFileExists("sound/Birthday1.wav");
                    case EnPlaySoundType.Birthday2:
                        return CheckSoundFileExists("sound/Birthday2.wav");
                    case EnPlaySoundType.Birthday3:
                        return CheckSoundFileExists("sound/Birthday3.wav");
                    case EnPlaySoundType.Birthday4:
                        return CheckSoundFileExists("sound/Birthday4.wav");
                }
            }

            // Для других типов: пробуем найти файл по имени в папке sound
            return TryResolveSoundByType(message.Type);
        }

        /// <summary>
        /// Returns the relative path as given, or null when the file is absent.
        /// </summary>
        private static string CheckSoundFileExists(string relativePath)
        {
            var fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), relativePath);
            // Не логируем отсутствие основных файлов - они должны быть предустановлены
            return File.Exists(fullPath) ? relativePath : null;
        }

        /// <summary>
        /// Попытка найти файл звука по имени типа (для других типов).
        /// Ищет файл: sound/{Type}.wav где Type - имя из PlayTypeSoundList
        /// </summary>
        private static string TryResolveSoundByType(string typeName)
        {
            // A message with neither FileName nor Type therefore plays nothing.
            if (string.IsNullOrEmpty(typeName))
                return null;

            // The type "Doorbell" gives "sound/Doorbell.wav", while a type such as "../x" resolves
            // outside the folder and is refused below.
            var soundFileName = $"sound/{typeName}.wav";
            if (!IsInsideSoundFolder(soundFileName))
            {
                _Logger.Warn($"Sound file path is outside sound folder (other type): {soundFileName}");
                return null;
            }
            var fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), soundFileName);

            if (File.Exists(fullPath))
            {
                _Logger.Debug($"Found sound file by type name (other type): {soundFileName}");
                return soundFileName;
            }

            _Logger.Warn($"Sound file not found (other type): {fullPath}");
            return null;
        }

        /// <summary>
        /// Разрешает имя файла или скачивает URL, возвращая относительный путь для воспроизведения
        /// Поддерживает:
        /// 1. Имена файлов вида {fileName}.wav (ищет в sound/)
        /// 2. HTTPS URL - файл скачивается в sound/ под своим именем
        /// </summary>
        private static string ResolveFileName(string fileName)
        {
            // Проверяем, является ли это URL
            if (Uri.TryCreate(fileName, UriKind.Absolute, out Uri uriResult))
            {
                // Это URL - скачиваем файл только с HTTP или HTTPS протоколами
                if (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps)
                {
                    try
                    {
                        var fileNameFromUrl = Path.GetFileName(uriResult.LocalPath);
                        var relativePath = Path.Combine("sound", fileNameFromUrl);
                        if (!IsInsideSoundFolder(relativePath))
                        {
                            _Logger.Error($"Sound file name from URL is not valid: {fileName}");
                            return null;
                        }
                        var fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), relativePath);

                        // Если файл уже существует - возвращаем его
                        if (File.Exists(fullPath))
                        {
                            // A file with the same name is reused as it stands, so a changed file
                            // at the same URL is not fetched again.
                            return relativePath;
                        }

                        // Скачиваем файл
                        _Logger.Info($"Downloading sound from URL: {fileName}");
                        using (var client = new System.Net.WebClient())
                        {
                            client.DownloadFile(uriResult, fullPath);
                        }

                        _Logger.Info($"Downloaded sound file: {fileNameFromUrl}");
                        return relativePath;
                    }
                    catch (Exception ex)
                    {
                        // A failed download returns null, so the caller logs the message as not
                        // found and plays nothing.
                        _Logger.Error($"Failed to download sound from URL {fileName}: {ex.Message}");
                        return null;
                    }
                }
            }

            // Это имя файла
            if (!Path.HasExtension(fileName))
            {
                // "beep" becomes "beep.wav", and a name that has an extension is left as it is.
                _Logger.Warn($"File format not specified for '{fileName}', using default .wav");
                fileName = fileName + ".wav";
            }

            // Пробуем найти файл в папке sound/
            var soundPath = Path.Combine("sound", fileName);
            // An absolute name that is not http or https, such as a rooted file path, replaces
            // "sound" when combined, and this check refuses it.
            if (!IsInsideSoundFolder(soundPath))
            {
                _Logger.Error($"Sound file path is outside sound folder: {fileName}");
                return null;
            }
            if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), soundPath)))
            {
                return soundPath;
            }

            _Logger.Error($"Sound file not found: {soundPath}");
            return null;
        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test, so "sound/../app.exe" maps to
        /// the app directory and is refused. An invalid path that makes GetFullPath throw also
        /// counts as outside.
        /// </summary>
        private static bool IsInsideSoundFolder(string relativePath)
        {
            try
            {
                var appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                var baseDir = Path.GetFullPath(Path.Combine(appDir, "sound"));
                // The trailing separator stops a sibling folder such as "sounds" from passing the
                // prefix test.
                if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    baseDir += Path.DirectorySeparatorChar;
                var fullPath = Path.GetFullPath(Path.Combine(appDir, relativePath));
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Ends only the socket side, while the sound-check thread stops through the
        /// ApplicationExit flag.
        /// </summary>
        public void Stop()
        {
            _SocketClient?.StopProcess();
            _SocketClient = null;
            _ReconnectThread?.Abort();
            _ReconnectThread = null;
        }

        private void StartReconnectTimer()
        {
            // Only one retry loop may run at a time.
            if (_ReconnectThread != null)
            {
                // Поток переподключения уже запущен
                return;
            }

            // Tries again every five seconds until TryConnect returns without throwing, then
            // clears the field and reports the new state.
            _ReconnectThread = new Thread((_) =>
            {
                while (true)
                {
                    try
                    {
                        TryConnect();
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(5000);
                    }
                }
                _ReconnectThread = null;
                _ConnectionStateChanged?.Invoke(this, null);
            });
            _ReconnectThread.Start();
        }

        /// <summary>
        /// Returns the last status the client reported, not the result of a fresh check.
        /// </summary>
        public bool IsConnected()
        {
            return _StatusConnected;
        }
    }
}
