/*
 * Saves and loads a Settings object as indented JSON at the single path given to the constructor.
 */
using System.IO;
using Newtonsoft.Json;

namespace Jalridex.Classes.Application
{
    public class Settings
    {
        public bool TopMost { get; set; } = false;
        public double Opacity { get; set; } = 1;
        public bool DiscordRPC { get; set; } = true;
    }

    public class SettingsManager
    {
        private readonly string _filePath;

        public SettingsManager(string filePath)
        {
            _filePath = filePath;
        }

        public void SaveSettings(Settings settings)
        {
            string json = JsonConvert.SerializeObject(settings, Newtonsoft.Json.Formatting.Indented);

            // Overwrites the whole file on each save.
            File.WriteAllText(_filePath, json);
        }

        public Settings LoadSettings()
        {
            // A missing file yields defaults without creating it, since only SaveSettings writes.
            // Properties absent from an existing file keep their initializer values.
            if (File.Exists(_filePath))
            {
                string json = File.ReadAllText(_filePath);
                return JsonConvert.DeserializeObject<Settings>(json);
            }
            else
            {
                return new Settings();
            }
        }
    }
}
