using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SoundAgent.Logic;
using SoundAgent.Models;
using Xunit;

namespace SoundAgent.Tests
{
    /// <summary>
    /// The rules that playing and the sound library rest on, called in this process: the program's own
    /// folder is this test's output, with its sound/ copied there by the build.
    /// </summary>
    public class RuleTests
    {
        private static string CallWorker(string method, object argument)
        {
            return (string)typeof(Worker).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { argument });
        }

        [Theory]
        [InlineData("Delivery", "", "sound/delivery.wav")] // a known type plays its own file
        [InlineData("Hall", "", "sound/Hall.wav")]         // Hall has no file of its own: sound/{Type}.wav
        [InlineData("Delivery", "kuku", "sound/kuku.wav")] // a file name comes before the type
        [InlineData("Unknown", "", null)]                  // no sound/{Type}.wav: nothing
        [InlineData("../SoundAgent", "", null)]            // a type that leads out of sound/ is refused
        public void GetBeepFileName_LooksUpFileNameThenTypeThenTypeName(string type, string fileName, string expected)
        {
            Assert.Equal(expected, CallWorker("GetBeepFileName", new PlaySoundMessage { Type = type, FileName = fileName }));
        }

        [Theory]
        [InlineData("kuku", "sound/kuku.wav")]                        // .wav is added to a name without one
        [InlineData("missing.wav", null)]                             // not in sound/
        [InlineData("../SoundAgent.exe", null)]                       // outside sound/, though it exists
        [InlineData("http://127.0.0.1:1/kuku.wav", "sound/kuku.wav")] // a URL whose file is there already is not fetched
        [InlineData("http://127.0.0.1:1/absent.wav", null)]           // a download that fails plays nothing
        public void ResolveFileName_FindsNamesInSoundAndDownloadsUrls(string fileName, string expected)
        {
            Assert.Equal(expected, CallWorker("ResolveFileName", fileName));
        }

        [Fact]
        public void CheckAndUpdateFiles_DownloadsMissingAndOtherSizedFilesAndLeavesEqualSizes()
        {
            using (var web = new WebFolder())
            {
                string local = Harness.NewFolder();
                File.WriteAllText(Path.Combine(web.Www, "sound", "a.wav"), "aaaa");
                File.WriteAllText(Path.Combine(web.Www, "sound", "b.wav"), "bbbbbb");
                File.WriteAllText(Path.Combine(web.Www, "sound", "c.wav"), "ccccc");
                File.WriteAllText(Path.Combine(local, "b.wav"), "old");
                File.WriteAllText(Path.Combine(local, "c.wav"), "old!!");

                AutoUpdateSounds.CheckAndUpdateFiles(
                    new Dictionary<string, string> { { "b.wav", "3" }, { "c.wav", "5" } }, local,
                    new Dictionary<string, string> { { "a.wav", "4" }, { "b.wav", "6" }, { "c.wav", "5" } }, web.Url + "sound/");

                Assert.Equal("aaaa", File.ReadAllText(Path.Combine(local, "a.wav")));
                Assert.Equal("bbbbbb", File.ReadAllText(Path.Combine(local, "b.wav")));
                Assert.Equal("old!!", File.ReadAllText(Path.Combine(local, "c.wav")));
            }
        }
    }
}
