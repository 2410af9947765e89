/*
 * Shared test helpers: fresh temp folders, free loopback ports, polling waits and child processes
 * with captured output. They back three disposable wrappers: a Node socket server, an nginx
 * serving a test folder, and a copied SoundAgent with its own config, home and sound file.
 * SocketServer and WebFolder wait in their constructors until their server answers. An Agent
 * writes its files in its constructor and runs only after Start. Dispose kills the process or
 * processes that each wrapper started.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// The job tests share one X display, one tray host and fixed key presses: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SoundAgent.Tests
{
    /// <summary>Folders, processes and waits that the tests share.</summary>
    internal static class Harness
    {
        public static readonly string BinDir = Path.GetDirectoryName(typeof(Harness).Assembly.Location);
        public static readonly string Root = FindRoot(BinDir);

        /// <summary>
        /// Climbs parent folders from the test binaries until one holds SoundAgent.slnx, so the
        /// tests must run from somewhere under the solution folder.
        /// </summary>
        private static string FindRoot(string dir)
        {
            while (!File.Exists(Path.Combine(dir, "SoundAgent.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string NewFolder()
        {
            // A new Guid per call keeps every test's files apart under one soundagent-tests
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "soundagent-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick an unused port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The listener is stopped so that the child server can bind the same port.
            listener.Stop();
            return port;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            // Polls every 200 ms, so the default 20 seconds gives about 100 checks.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (condition())
                    return true;
                Thread.Sleep(200);
            }
            // One last check after the deadline, so a condition that turned true during the final
            // sleep still counts.
            return condition();
        }

        /// <summary>Runs a command to its end and returns its exit code.</summary>
        public static int Run(string file, string arguments)
        {
            return Run(file, arguments, out _);
        }

        public static int Run(string file, string arguments, out string output)
        {
            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to its end before WaitForExit, so a child that fills the pipe
                // cannot block on it while this waits.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>Starts a process whose standard output (and error) is collected in output.</summary>
        public static Process Start(string file, string arguments, string dir, StringBuilder output, string port = "")
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // PORT is always set, empty unless a port is given.
            info.EnvironmentVariables["PORT"] = port;
            var process = new Process { StartInfo = info };
            // Both streams feed one builder, and their events come on other threads, so every
            // append and read takes the builder's lock.
            DataReceivedEventHandler collect = (s, e) =>
            {
                lock (output)
                    output.AppendLine(e.Data);
            };
            process.OutputDataReceived += collect;
            process.ErrorDataReceived += collect;
            process.Start();
            // Without these calls the DataReceived events never fire.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        public static string Read(string path)
        {
            // A file not written yet reads as empty, so Logged keeps polling instead of failing.
            if (!File.Exists(path))
                return "";
            // The sharing flags let the test read a log that the running program still holds open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }

    /// <summary>The stand-in command server, stubs/socket-server, on a port of its own.</summary>
    internal sealed class SocketServer : IDisposable
    {
        private readonly StringBuilder _Output = new StringBuilder();
        private readonly Process _Process;

        public SocketServer(int port)
        {
            Port = port;
            // The port reaches server.js through the PORT variable that Harness.Start sets.
            _Process = Harness.Start("node", "server.js", Path.Combine(Harness.Root, "stubs", "socket-server"), _Output, port.ToString());
            // The assertion message carries the server's output, so a failed start shows why.
            Assert.True(Harness.WaitFor(() => Output.Contains("listening")), Output);
        }

        public int Port { get; }

        public string Output
        {
            get
            {
                lock (_Output)
                    return _Output.ToString();
            }
        }

        /// <summary>
        /// Writes one line to the server's standard input, which Harness.Start redirected.
        /// </summary>
        public void Send(string json)
        {
            _Process.StandardInput.WriteLine(json);
            _Process.StandardInput.Flush();
        }

        public void Dispose()
        {
            _Process.Kill();
            _Process.WaitForExit();
        }
    }

    /// <summary>The stand-in web server, stubs/http-server's nginx.conf, serving a folder of the test's.</summary>
    internal sealed class WebFolder : IDisposable
    {
        private readonly StringBuilder _Output = new StringBuilder();
        private readonly Process _Process;

        public WebFolder()
        {
            string prefix = Harness.NewFolder();
            int port = Harness.FreePort();
            string config = File.ReadAllText(Path.Combine(Harness.Root, "stubs", "http-server", "nginx.conf"));
            // The copied config listens on the free port instead of the fixed one in the shared
            // file.
            File.WriteAllText(Path.Combine(prefix, "nginx.conf"), config.Replace("127.0.0.1:8080", "127.0.0.1:" + port));
            // htpasswd is copied beside nginx.conf in the prefix folder that -p names.
            File.Copy(Path.Combine(Harness.Root, "stubs", "http-server", "htpasswd"), Path.Combine(prefix, "htpasswd"));
            Www = Path.Combine(prefix, "www");
            Directory.CreateDirectory(Path.Combine(Www, "sound"));
            Url = $"http://127.0.0.1:{port}/";
            _Process = Harness.Start("nginx", $"-p {prefix} -c nginx.conf", prefix, _Output);
            // curl -f fails on an HTTP error status, so this waits until nginx answers the root
            // URL with success.
            Assert.True(Harness.WaitFor(() => Harness.Run("curl", "-sf " + Url) == 0));
        }

        public string Www { get; }
        public string Url { get; }

        /// <summary>nginx's access log.</summary>
        public string Output
        {
            get
            {
                lock (_Output)
                    return _Output.ToString();
            }
        }

        public void Dispose()
        {
            _Process.Kill();
            _Process.WaitForExit();
        }
    }

    /// <summary>
    /// A copy of the built program in a folder of its own, with the config that the test gives it, a
    /// home folder whose HKCU Run key exists, and its sound captured into played.raw.
    /// </summary>
    internal sealed class Agent : IDisposable
    {
        public Agent(string agentId, int socketPort, params (string Key, string Value)[] settings)
        {
            Dir = Harness.NewFolder();
            // Log files are left out, so each copy starts with no log lines from other runs.
            foreach (string file in Directory.GetFiles(Harness.BinDir, "*.*").Where(f => !f.EndsWith(".log")))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(Dir, "sound"));
            foreach (string file in Directory.GetFiles(Path.Combine(Harness.BinDir, "sound")))
                File.Copy(file, Path.Combine(Dir, "sound", Path.GetFileName(file)));

            var config = new StringBuilder();
            config.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <connectionStrings>");
            // The ampersand is written as &amp; because the config is XML.
            config.AppendLine($"    <add name=\"SocketServerAddress\" connectionString=\"ws://127.0.0.1:{socketPort}/socket.io/?EIO=3&amp;transport=websocket\" />");
            config.AppendLine("  </connectionStrings>\n  <appSettings>");
            config.AppendLine($"    <add key=\"AgentId\" value=\"{agentId}\" />");
            foreach (var setting in settings)
                config.AppendLine($"    <add key=\"{setting.Key}\" value=\"{setting.Value}\" />");
            config.AppendLine("  </appSettings>\n</configuration>");
            // The config is named after SoundAgent.exe, the name that ConfigurationManager reads
            // for that program.
            File.WriteAllText(ConfigPath, config.ToString());

            string home = Path.Combine(Dir, "home");
            // Mono keeps the current user's registry under HOME, so this gives the copy its own
            // Run key.
            Directory.CreateDirectory(Path.Combine(home, ".mono/registry/CurrentUser/software/microsoft/windows/currentversion/run"));
            // The default ALSA device writes raw samples into played.raw through the file plugin
            // and plays them to the null device, so the test can check the sound without speakers.
            File.WriteAllText(Path.Combine(home, ".asoundrc"),
                $"pcm.!default {{ type file slave.pcm \"null\" file \"{Path.Combine(Dir, "played.raw")}\" format \"raw\" }}\n");
            // TMPDIR points here at Start, so the program's temp files stay inside this folder.
            Directory.CreateDirectory(Temp);
        }

        public string Dir { get; }
        public string ConfigPath => Path.Combine(Dir, "SoundAgent.exe.config");
        public string Temp => Path.Combine(Dir, "tmp");
        public string Log => Harness.Read(Path.Combine(Dir, "SoundAgent.log"));
        /// <summary>
        /// pgrep -f matches the full command line, which holds this copy's unique folder, and exits
        /// with 0 only when a process matches.
        /// </summary>
        public bool IsRunning => Harness.Run("pgrep", $"-f {Dir}/SoundAgent.exe") == 0;

        /// <summary>Starts the program as the README does: mono SoundAgent.exe, in its own folder.</summary>
        public void Start()
        {
            var info = new ProcessStartInfo("mono", Path.Combine(Dir, "SoundAgent.exe")) { UseShellExecute = false, WorkingDirectory = Dir };
            // The home folder prepared in the constructor gives this copy its own registry and
            // sound device.
            info.EnvironmentVariables["HOME"] = Path.Combine(Dir, "home");
            info.EnvironmentVariables["TMPDIR"] = Temp;
            // Disposing the Process object only releases the handle; the program keeps running
            // until Dispose kills it.
            Process.Start(info).Dispose();
        }

        /// <summary>Waits until the log holds text, and returns whether it does.</summary>
        public bool Logged(string text, int seconds = 20)
        {
            // Polls the log file itself, so text the program has not yet flushed to disk is not
            // seen.
            return Harness.WaitFor(() => Log.Contains(text), seconds);
        }

        public void Dispose()
        {
            // Also ends the copy that a restart started.
            Harness.Run("pkill", $"-KILL -f {Dir}/SoundAgent.exe");
        }
    }
}
