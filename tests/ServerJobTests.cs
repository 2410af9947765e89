/*
 * Each test starts an Agent process with an id, a port and optional settings, and runs it against
 * fake servers: a SocketServer that records what the agent sends and pushes commands to it, and a
 * WebFolder that serves sounds, an update manifest and a compiled installer. Results are checked
 * by polling the agent's log, the server output or files on disk until they match or the wait runs
 * out. The servers are created before Start so that the agent's first connection or fetch can
 * reach them.
 */
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Xunit;

namespace SoundAgent.Tests
{
    /// <summary>The jobs that the command server, the web folder of sounds and the update site drive.</summary>
    public class ServerJobTests
    {
        [Fact]
        public void Connect_IdentifiesGoesInactiveWhenTheServerStopsAndConnectsAgain()
        {
            // The port is chosen once so that a second server can take it over after the first one
            // stops.
            int port = Harness.FreePort();
            using (var agent = new Agent("42", port))
            {
                // Disposing this server while the agent keeps running is what causes the
                // Disconnected state checked below.
                using (var server = new SocketServer(port))
                {
                    agent.Start();
                    // The id 42 given to Agent is sent as a JSON number, not a string.
                    Assert.True(Harness.WaitFor(() => server.Output.Contains("setIdentifier {\"clientKey\":\"electron-beep\",\"identifier\":42}")), server.Output);
                    Assert.True(agent.Logged("Connection state: Connected"), agent.Log);
                }

                // Noticing the lost connection can take longer, so this wait uses the larger limit
                // of 40.
                Assert.True(agent.Logged("Connection state: Disconnected", 40), agent.Log);

                using (var server = new SocketServer(port))
                {
                    // The test does nothing to trigger a reconnect; the agent must find the new
                    // server on the same port by itself.
                    Assert.True(Harness.WaitFor(() => server.Output.Contains("\"identifier\":42"), 30), server.Output);
                    // Two matches mean one from the first connection and one from the reconnect.
                    Assert.True(Harness.WaitFor(() => Regex.Matches(agent.Log, "Connection state: Connected").Count == 2), agent.Log);
                }
            }
        }

        [Fact]
        public void Play_ByTypeFileNameAndUrl_NothingOutsideTheSoundFolder()
        {
            using (var web = new WebFolder())
            using (var server = new SocketServer(Harness.FreePort()))
            using (var agent = new Agent("42", server.Port))
            {
                string sound = Path.Combine(agent.Dir, "sound");
                // remote.wav exists only on the web side, so playing its URL needs a download.
                File.Copy(Path.Combine(sound, "kuku.wav"), Path.Combine(web.Www, "remote.wav"));
                // Foo has no file of its own, so this copy is what the sound/{Type}.wav fallback
                // finds.
                File.Copy(Path.Combine(sound, "kuku.wav"), Path.Combine(sound, "Foo.wav"));
                agent.Start();
                Assert.True(agent.Logged("Connection state: Connected"), agent.Log);

                // Each entry holds the command sent, the type expected in the log (empty when only
                // a file name is given), and the file expected in sound/.
                var commands = new[]
                {
                    ("{\"type\":\"Delivery\"}", "Delivery", "delivery.wav"),
                    ("{\"type\":\"1\"}", "1", "delivery.wav"),
                    ("{\"type\":\"Foo\"}", "Foo", "Foo.wav"),
                    ("{\"fileName\":\"kuku\"}", "", "kuku.wav"),
                    ("{\"fileName\":\"bowl.wav\"}", "", "bowl.wav"),
                    ($"{{\"fileName\":\"{web.Url}remote.wav\"}}", "", "remote.wav")
                };
                foreach (var (command, type, file) in commands)
                {
                    server.Send(command);
                    // With an empty type the log line has two spaces between "Play" and the path.
                    Assert.True(agent.Logged($"Start Play {type} {sound}/{file}"), command + "\n" + agent.Log);
                }
                // The download from the URL stays in sound/ after it is played.
                Assert.True(File.Exists(Path.Combine(sound, "remote.wav")));

                server.Send("{\"fileName\":\"../x\"}");
                // ".wav" is added to the name before the path check refuses it.
                Assert.True(agent.Logged("Sound file path is outside sound folder: ../x.wav"), agent.Log);
                // The two spaces match the empty type, and the path is where ../x.wav would lead.
                Assert.DoesNotContain("Start Play  " + Path.Combine(agent.Dir, "x.wav"), agent.Log);
            }
        }

        [Fact]
        public void Speak_TheTextOfASynthesizeCommand()
        {
            using (var server = new SocketServer(Harness.FreePort()))
            using (var agent = new Agent("42", server.Port))
            {
                agent.Start();
                Assert.True(agent.Logged("Connection state: Connected"), agent.Log);

                server.Send("{\"synthesize\":\"Order 42\"}");

                // Speech fills the sound plugin's buffer, so its samples reach played.raw while the program runs.
                string played = Path.Combine(agent.Dir, "played.raw");
                // More than 4000 non-zero bytes shows that real speech samples were written, not
                // just silence.
                Assert.True(Harness.WaitFor(() => File.Exists(played) && File.ReadAllBytes(played).Count(b => b != 0) > 4000, 30), agent.Log);
            }
        }

        [Fact]
        public void SoundLibrary_DownloadsWhatSoundLacksAtStartAndEveryInterval()
        {
            using (var web = new WebFolder())
            using (var agent = new Agent("", Harness.FreePort(), ("AutoUpdateSoundUrl", web.Url + "sound/"), ("IntervalCheckSounds", "3")))
            {
                string sound = Path.Combine(agent.Dir, "sound");
                File.WriteAllText(Path.Combine(web.Www, "sound", "new.wav"), "new");
                agent.Start();
                Assert.True(Harness.WaitFor(() => File.Exists(Path.Combine(sound, "new.wav"))), agent.Log);

                File.WriteAllText(Path.Combine(web.Www, "sound", "later.wav"), "later");

                Assert.True(Harness.WaitFor(() => File.Exists(Path.Combine(sound, "later.wav"))), agent.Log);
                // Comparing the content shows that the whole file was downloaded, not only
                // created.
                Assert.Equal("later", File.ReadAllText(Path.Combine(sound, "later.wav")));
            }
        }

        private static Agent UpdatingAgent(WebFolder web, string version)
        {
            // The manifest's url is a path; the agent is expected to resolve it against the site
            // it fetched update.xml from.
            File.WriteAllText(Path.Combine(web.Www, "update.xml"), $"<item><version>{version}</version><url>/installer/Setup.exe</url></item>");
            // The installer marks that it ran beside itself.
            Directory.CreateDirectory(Path.Combine(web.Www, "installer"));
            // The installer is compiled into the web folder, and when it runs it writes a ".ran"
            // file next to its own location.
            var parameters = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(web.Www, "installer", "Setup.exe") };
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "class Setup { static void Main() { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".ran\", \"\"); } }");
            Assert.Empty(result.Errors);
            // The credentials are checked below by the user name in the web server's log.
            return new Agent("", Harness.FreePort(), ("AutoUpdateUrl", web.Url + "update.xml"), ("AutoUpdateAuthDownload", "user:password"));
        }

        [Fact]
        public void SelfUpdate_StartsANewerInstallerAndExits()
        {
            using (var web = new WebFolder())
            using (var agent = UpdatingAgent(web, "9.9.9.9"))
            {
                agent.Start();

                // The marker is under agent.Temp, so the installer was downloaded to the agent's
                // temp folder and run from there.
                Assert.True(Harness.WaitFor(() => File.Exists(Path.Combine(agent.Temp, "Setup.exe.ran"))), agent.Log + web.Output);
                Assert.Contains("- user [", web.Output);
                // After starting the installer, the agent ends itself.
                Assert.True(Harness.WaitFor(() => !agent.IsRunning), agent.Log);
            }
        }

        [Fact]
        public void SelfUpdate_DoesNothingForTheSameVersion()
        {
            using (var web = new WebFolder())
            using (var agent = UpdatingAgent(web, "1.0.0.0"))
            {
                agent.Start();

                Assert.True(Harness.WaitFor(() => web.Output.Contains("GET /update.xml")), web.Output);
                // The pause gives the agent time to act if it mistook the equal version for a
                // newer one.
                System.Threading.Thread.Sleep(3000);
                Assert.True(agent.IsRunning);
                Assert.DoesNotContain("/installer/", web.Output);
            }
        }
    }
}
