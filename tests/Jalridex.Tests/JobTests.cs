/*
 * Checks settings persistence, exception logging, the main form's round trip of its settings, and
 * Discord presence over a local socket served by a Python script. Each test works in a fresh
 * temporary folder from NewFolder. Three tests point the current directory or XDG_RUNTIME_DIR at
 * that folder, because the code under test takes its paths from those.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jalridex.Classes.Application;
using Jalridex.Classes.Integrations;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Jalridex.Tests
{
    // One class, so that its tests, which change the current directory, run one at a time.
    public class JobTests
    {
        /// <summary>
        /// A random name gives each call its own empty folder, so no test sees files left by
        /// another.
        /// </summary>
        private static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        [Fact]
        public void Settings_AreLoadedBackWithDefaultsForWhatTheFileLacks()
        {
            string filePath = Path.Combine(NewFolder(), "settings.json");
            var settingsManager = new SettingsManager(filePath);

            // A missing file gives the default Opacity of 1, and loading alone must not create the
            // file.
            Assert.Equal(1, settingsManager.LoadSettings().Opacity);
            Assert.False(File.Exists(filePath));

            // The file sets only TopMost, so DiscordRPC and Opacity must come back as their
            // defaults, true and 1.
            File.WriteAllText(filePath, "{ \"TopMost\": true }");
            Settings settings = settingsManager.LoadSettings();
            Assert.True(settings.TopMost && settings.DiscordRPC);
            Assert.Equal(1, settings.Opacity);

            // TopMost is left unset here and must read back as false, which shows the saved file
            // replaces the defaults.
            settingsManager.SaveSettings(new Settings() { Opacity = 0.5, DiscordRPC = false });
            settings = settingsManager.LoadSettings();
            Assert.False(settings.TopMost || settings.DiscordRPC);
            Assert.Equal(0.5, settings.Opacity);
        }

        [Fact]
        public void LogException_WritesANumberedJsonLogAndShowsTheNotice()
        {
            Directory.SetCurrentDirectory(NewFolder());
            var exceptionLogger = new ExceptionLogger();
            // This write only works if the ExceptionLogger constructor created bin/logs. The file
            // counts as an earlier log, so the new log is numbered 2. Its name does not match "Log
            // File *", so Single below finds only the new log.
            File.WriteAllText("bin/logs/earlier.json", "");
            int notices = 0;
            // LogException blocks while its notice is open. Idle still fires in that modal loop,
            // and this handler closes every open form and counts each one.
            EventHandler closeNotice = (sender, e) => Application.OpenForms.Cast<Form>().ToList().ForEach(form => { notices++; form.Close(); });

            Application.Idle += closeNotice;
            exceptionLogger.LogException(new InvalidOperationException("outer", new ArgumentException("inner")));
            // The handler is removed so it cannot close forms in later tests.
            Application.Idle -= closeNotice;

            string filePath = Directory.GetFiles("bin/logs", "Log File *").Single();
            Assert.Matches(@"^Log File 2 \d{4}-\d\d-\d\d \d\d-\d\d-\d\d\.json$", Path.GetFileName(filePath));
            JObject log = JObject.Parse(File.ReadAllText(filePath));
            Assert.Equal("outer System.InvalidOperationException inner", string.Join(" ", log["Message"], log["Type"], log["InnerExceptionMessage"]));
            Assert.Equal(1, notices);
        }

        [Fact]
        public void MainForm_AppliesSavesAndLoadsBackItsSettings()
        {
            Directory.SetCurrentDirectory(NewFolder());
            Directory.CreateDirectory("bin");
            var mainForm = new MainForm();
            mainForm.Show();
            // With no settings file, the defaults are TopMost false and DiscordRPC true, so
            // flipping both gives true and false; each flip saves.
            mainForm.Controls.OfType<CheckBox>().ToList().ForEach(checkBox => checkBox.Checked = !checkBox.Checked);
            mainForm.Controls.OfType<TrackBar>().Single().Value = 40;

            Assert.True(mainForm.TopMost);
            // Opacity is compared to two decimal places, not exactly.
            Assert.Equal(0.4, mainForm.Opacity, 2);
            mainForm.Close();
            Assert.Contains("\"DiscordRPC\": false", File.ReadAllText("bin/settings.json"));

            // A second form built in the same folder must read the saved values back from
            // bin/settings.json.
            mainForm = new MainForm();
            Assert.True(mainForm.TopMost);
            Assert.Equal(0.4, mainForm.Opacity, 2);
            mainForm.Dispose();
        }

        [Fact]
        public void DiscordRichPresence_IsShownUpdatedClearedAndShownAgain()
        {
            // The package and the stand-in both look for the socket in XDG_RUNTIME_DIR.
            Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", NewFolder());
            // The output reader runs on another thread, and BlockingCollection lets the test
            // thread wait for its lines.
            var lines = new BlockingCollection<string>();
            Func<string, string> waitFor = start =>
            {
                string line;
                // Lines without the prefix are skipped, and each wait times out after 30 seconds.
                // For "presence: {...}", waiting for "presence: " returns "{...}".
                do Assert.True(lines.TryTake(out line, 30000), "no line starting with " + start);
                while (!line.StartsWith(start));
                return line.Substring(start.Length);
            };
            var stub = Process.Start(new ProcessStartInfo("python3", "../../../../../stubs/discord_ipc.py") { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory });
            // Data is null at end of stream, so it is stored as "" and StartsWith never meets
            // null.
            stub.OutputDataReceived += (sender, e) => lines.Add(e.Data ?? "");
            stub.BeginOutputReadLine();
            try
            {
                // Connecting before the script reports it is listening could find no socket.
                waitFor("listening");
                var discordRichPresence = new DiscordRichPresence("1000000000000000000");

                discordRichPresence.Enable();
                JObject presence = JObject.Parse(waitFor("presence: "));
                string[] paths = { "details", "state", "buttons[0].label", "buttons[1].label", "assets.large_image" };
                Assert.Equal("discord.gg/jalridex|Reach For The Moon!|Download|Join Discord|jalridex_icon", string.Join("|", paths.Select(path => presence.SelectToken(path))));

                discordRichPresence.presenceInformation.State = "Testing";
                discordRichPresence.SetPresence();
                Assert.Equal("Testing", (string)JObject.Parse(waitFor("presence: "))["state"]);

                discordRichPresence.Disable();
                waitFor("presence cleared");
                // Enabling again must resend the last state, "Testing", not the initial one.
                discordRichPresence.Enable();
                Assert.Equal("Testing", (string)JObject.Parse(waitFor("presence: "))["state"]);
                discordRichPresence.Dispose();
            }
            finally
            {
                // Killing the script in finally keeps it from outliving a failed assertion.
                stub.Kill();
            }
        }
    }
}
