// Stand-in for System.Speech.Synthesis, which Mono lacks. It hands on to espeak-ng (Debian): the voices
// are those that `espeak-ng --voices` lists, and Speak writes the text to a temporary wav with espeak-ng,
// then plays it to its end with System.Media.SoundPlayer. Only what Worker.PlayBeepSound calls is here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Media;

namespace System.Speech.Synthesis
{
    public enum VoiceGender
    {
        NotSet,
        Male,
        Female,
        Neutral
    }

    public class VoiceInfo
    {
        internal VoiceInfo(string name, CultureInfo culture, VoiceGender gender, string file)
        {
            Name = name;
            Culture = culture;
            Gender = gender;
            File = file;
        }

        public string Name { get; }
        public CultureInfo Culture { get; }
        public VoiceGender Gender { get; }
        /// <summary>The voice as espeak-ng's -v takes it.</summary>
        internal string File { get; }
    }

    public class InstalledVoice
    {
        internal InstalledVoice(VoiceInfo voiceInfo)
        {
            VoiceInfo = voiceInfo;
        }

        public VoiceInfo VoiceInfo { get; }
    }

    public sealed class SpeechSynthesizer : IDisposable
    {
        private string _Voice;
        private ReadOnlyCollection<InstalledVoice> _Voices;

        /// <summary>0 to 100; 100 is espeak-ng's normal amplitude.</summary>
        public int Volume { get; set; } = 100;
        /// <summary>-10 to 10; each step of 10 triples or thirds espeak-ng's normal 175 words a minute.</summary>
        public int Rate { get; set; }

        public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
        {
            // Read once: SelectVoice looks the name up in the same list.
            if (_Voices != null)
                return _Voices;
            var voices = new List<InstalledVoice>();
            // Columns: Pty Language Age/Gender VoiceName File Other-languages, after a heading line.
            string[] lines = RunEspeak("--voices", null).Split('\n');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // mbrola voices (files under mb/) speak only where the separate mbrola program and its data are.
                if (columns.Length < 5 || columns[4].StartsWith("mb/"))
                    continue;
                CultureInfo culture;
                try
                {
                    culture = new CultureInfo(columns[1]);
                }
                catch (CultureNotFoundException)
                {
                    culture = CultureInfo.InvariantCulture;
                }
                VoiceGender gender = columns[2].EndsWith("F") ? VoiceGender.Female : columns[2].EndsWith("M") ? VoiceGender.Male : VoiceGender.NotSet;
                voices.Add(new InstalledVoice(new VoiceInfo(columns[3], culture, gender, columns[4])));
            }
            _Voices = voices.AsReadOnly();
            return _Voices;
        }

        public void SelectVoice(string name)
        {
            foreach (var voice in GetInstalledVoices())
            {
                if (voice.VoiceInfo.Name == name)
                {
                    _Voice = voice.VoiceInfo.File;
                    return;
                }
            }
            throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", nameof(name));
        }

        public void Speak(string textToSpeak)
        {
            string wav = Path.GetTempFileName();
            try
            {
                int speed = (int)(175 * Math.Pow(3, Rate / 10.0));
                string voice = _Voice == null ? "" : $"-v {_Voice} ";
                RunEspeak($"{voice}-a {Volume} -s {speed} -w \"{wav}\" --stdin", textToSpeak);
                using (var player = new SoundPlayer(wav))
                {
                    player.PlaySync();
                }
            }
            finally
            {
                File.Delete(wav);
            }
        }

        private static string RunEspeak(string arguments, string input)
        {
            var info = new ProcessStartInfo("espeak-ng", arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"espeak-ng {arguments} exited with {process.ExitCode}");
                return output;
            }
        }

        public void Dispose()
        {
        }
    }
}
