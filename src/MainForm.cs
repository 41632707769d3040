/*
 * Builds a small window whose three controls edit a Settings object loaded from bin/settings.json
 * under the current directory. Each control change applies itself to the form or to Discord
 * presence, then writes the whole Settings object back. The presence object lives as long as the
 * form and is disposed when it closes.
 */
using System.IO;
using System.Windows.Forms;
using Jalridex.Classes.Application;
using Jalridex.Classes.Integrations;

namespace Jalridex
{
    public class MainForm : Form
    {
        private const string DiscordClientId = "1000000000000000000";

        private readonly SettingsManager _settingsManager;
        private readonly Settings _settings;
        private readonly DiscordRichPresence _discordRichPresence = new DiscordRichPresence(DiscordClientId);

        public MainForm()
        {
            // The same bin folder under the current directory that ExceptionLogger uses.
            _settingsManager = new SettingsManager(Path.Combine(Directory.GetCurrentDirectory(), "bin", "settings.json"));
            _settings = _settingsManager.LoadSettings();

            Text = "Jalridex";
            TopMost = _settings.TopMost;
            Opacity = _settings.Opacity;

            var topMostCheckBox = new CheckBox() { Text = "Top Most", Checked = _settings.TopMost, Top = 5, Left = 5 };
            // TrackBar throws if Value falls outside 10 to 100, so a stored Opacity must lie
            // between 0.1 and 1.0; 0.4 becomes 40, and the cast drops any fraction.
            var opacityTrackBar = new TrackBar() { Minimum = 10, Maximum = 100, Value = (int)(_settings.Opacity * 100), Top = 30, Width = 230 };
            var discordCheckBox = new CheckBox() { Text = "Discord RPC", Checked = _settings.DiscordRPC, Top = 80, Left = 5 };

            // The handlers are attached only after the initial Checked and Value are set, so
            // building the controls neither saves nor toggles presence.
            topMostCheckBox.CheckedChanged += (sender, e) =>
            {
                TopMost = _settings.TopMost = topMostCheckBox.Checked;
                _settingsManager.SaveSettings(_settings);
            };
            opacityTrackBar.ValueChanged += (sender, e) =>
            {
                // Dividing by 100.0 keeps the fraction: 40 gives 0.4, where integer division would
                // give 0.
                Opacity = _settings.Opacity = opacityTrackBar.Value / 100.0;
                _settingsManager.SaveSettings(_settings);
            };
            discordCheckBox.CheckedChanged += (sender, e) =>
            {
                // The setting must be written first, because SetDiscordRichPresence reads it to
                // choose between Enable and Disable.
                _settings.DiscordRPC = discordCheckBox.Checked;
                SetDiscordRichPresence();
                _settingsManager.SaveSettings(_settings);
            };

            Controls.AddRange(new Control[] { topMostCheckBox, opacityTrackBar, discordCheckBox });
            // No handler has fired yet, so the loaded Discord setting is applied here once.
            SetDiscordRichPresence();
        }

        private void SetDiscordRichPresence()
        {
            if (_settings.DiscordRPC) _discordRichPresence.Enable();
            else _discordRichPresence.Disable();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _discordRichPresence.Dispose();
            base.OnFormClosed(e);
        }
    }
}
