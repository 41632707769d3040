/*
 * Shows rich presence on Discord through the DiscordRPC library. Enable connects the client and
 * pushes the presence, SetPresence rebuilds it from presenceInformation, and Disable disconnects
 * and swaps in a new client. The _isEnabled flag guards each step, so repeated Enable or Disable
 * calls do nothing.
 */
using DiscordRPC;
using DiscordRPC.Logging;

namespace Jalridex.Classes.Integrations
{
    public class PresenceInformation
    {
        public string Details { get; set; } = "discord.gg/jalridex";
        public string State { get; set; } = "Reach For The Moon!";
        public string LargeImageKey { get; set; } = "jalridex_icon";
        public string LargeImageText { get; set; }
        public string SmallImageKey { get; set; }
        public string SmallImageText { get; set; }
        public string Button1Label { get; set; } = "Download";
        public string Button2Label { get; set; } = "Join Discord";
        public string Button1Link { get; set; } = "";
        public string Button2Link { get; set; } = "https://discord.gg/jalridex";
    }

    public class DiscordRichPresence
    {
        private DiscordRpcClient _client;
        private bool _isEnabled;

        /// <summary>
        /// SetPresence reads these values each time it runs, so edits show only after SetPresence
        /// or Enable is called.
        /// </summary>
        public PresenceInformation presenceInformation = new PresenceInformation();

        public DiscordRichPresence(string clientId)
        {
            // The logger writes only warnings and errors to the console.
            _client = new DiscordRpcClient(clientId)
            {
                Logger = new ConsoleLogger() { Level = DiscordRPC.Logging.LogLevel.Warning }
            };
        }

        public void Enable()
        {
            if (_isEnabled) return;

            _client.Initialize();
            _isEnabled = true;
            // Pushes whatever presenceInformation holds now, including edits made while disabled.
            SetPresence();
        }

        public void Disable()
        {
            if (!_isEnabled) return;

            _client.Deinitialize();
            // A deinitialized client cannot connect again, so the next enable works on a new one.
            _client = new DiscordRpcClient(_client.ApplicationID) { Logger = _client.Logger };
            _isEnabled = false;
        }

        public void SetPresence()
        {
            // While disabled this returns silently, so callers need not check the state first.
            if (!_isEnabled) return;

            // Both buttons are always sent, even when a label or link is left empty.
            _client.SetPresence(new RichPresence()
            {
                Details = presenceInformation.Details,
                State = presenceInformation.State,
                Buttons = new Button[]
                {
                    new Button() { Label = presenceInformation.Button1Label, Url = presenceInformation.Button1Link },
                    new Button() { Label = presenceInformation.Button2Label, Url = presenceInformation.Button2Link }
                },
                Assets = new Assets()
                {
                    LargeImageKey = presenceInformation.LargeImageKey,
                    LargeImageText = presenceInformation.LargeImageText,
                    SmallImageKey = presenceInformation.SmallImageKey,
                    SmallImageText = presenceInformation.SmallImageText
                }
            });
        }

        /// <summary>
        /// Disposes only the current client, which after Disable is the fresh, never-initialized
        /// one.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
        }

    }
}
