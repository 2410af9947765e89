using System.IO;
using System.Text;
using Xunit;

namespace SoundAgent.Tests
{
    /// <summary>The jobs of the window and the tray, through the program as Program.Main starts it.</summary>
    public class ProgramTests
    {
        private static int VisibleWindows()
        {
            Harness.Run("xdotool", "search --onlyvisible --name ^SoundAgent$", out string output);
            return output.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
        }

        private static void Xdotool(string arguments)
        {
            Assert.Equal(0, Harness.Run("xdotool", arguments));
        }

        [Fact]
        public void Start_WritesTheAutostartEntryAndOpensTheWindowWithoutASavedId()
        {
            using (var agent = new Agent("", Harness.FreePort()))
            {
                agent.Start();

                Assert.True(Harness.WaitFor(() => VisibleWindows() == 1));
                // Mono writes the registry a few seconds after a change.
                string run = Path.Combine(agent.Dir, "home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/run/values.xml");
                Assert.True(Harness.WaitFor(() => Harness.Read(run).Contains($"<value name=\"SoundAgent\"\ntype=\"string\">{agent.Dir}/SoundAgent.exe</value>")), Harness.Read(run));
            }
        }

        [Fact]
        public void Settings_RefusesAnEmptyIdAndRestartsUnderASavedOne()
        {
            using (var server = new SocketServer(Harness.FreePort()))
            using (var agent = new Agent("", server.Port))
            {
                agent.Start();
                Assert.True(Harness.WaitFor(() => VisibleWindows() == 1));

                // Enter presses Save, the window's accept button: with no id a message box opens.
                Xdotool("search --onlyvisible --name ^SoundAgent$ key --window %1 Return");
                Assert.True(Harness.WaitFor(() => VisibleWindows() == 2));
                Xdotool("key Return");
                Assert.True(Harness.WaitFor(() => VisibleWindows() == 1));
                Assert.Contains("<add key=\"AgentId\" value=\"\" />", File.ReadAllText(agent.ConfigPath));

                // A click into the id box (keys alone don't move the focus without a window manager), then save 77.
                Xdotool("search --onlyvisible --name ^SoundAgent$ mousemove --window %1 150 22 click 1 type 77");
                Xdotool("key Return");

                Assert.True(Harness.WaitFor(() => server.Output.Contains("\"identifier\":77")), server.Output);
                Assert.Contains("<add key=\"AgentId\" value=\"77\" />", File.ReadAllText(agent.ConfigPath));
            }
        }

        [Fact]
        public void Exit_FromTheTrayMenuEndsTheProcess()
        {
            var trayOutput = new StringBuilder();
            using (var tray = Harness.Start("trayer", "--edge top --align left --widthtype pixel --width 24 --height 24", Harness.BinDir, trayOutput))
            using (var agent = new Agent("", Harness.FreePort()))
            {
                Assert.True(Harness.WaitFor(() => Harness.Run("xdotool", "search --name ^panel$") == 0));
                agent.Start();
                Assert.True(Harness.WaitFor(() => VisibleWindows() == 1));

                // The tray icon stands at the top left; its menu opens below the pointer: Settings, then Exit.
                Xdotool("mousemove 12 12 click 3 sleep 1 mousemove 60 46 click 1");

                Assert.True(Harness.WaitFor(() => !agent.IsRunning), agent.Log);
                tray.Kill();
            }
        }
    }
}
