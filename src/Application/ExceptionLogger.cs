/*
 * Saves a JSON snapshot of an exception to a logs folder under bin in the current working
 * directory, then shows an error dialog. The constructor creates the folder, and each LogException
 * call gets a fresh numbered name from GenerateLogFileName and writes one file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Jalridex.Classes.Application
{
    public class ExceptionLogger
    {
        private readonly string _binDirectoryPath;
        private readonly string _logDirectoryPath;

        public ExceptionLogger()
        {
            _binDirectoryPath = Path.Combine(Directory.GetCurrentDirectory(), "bin");

            _logDirectoryPath = Path.Combine(_binDirectoryPath, "logs");

            if (!Directory.Exists(_logDirectoryPath))
            {
                Directory.CreateDirectory(_logDirectoryPath);
            }
        }

        public void LogException(Exception ex)
        {
            try
            {
                string fileName = GenerateLogFileName();

                string filePath = Path.Combine(_logDirectoryPath, fileName);

                // Only the first inner exception's message is kept. Timestamp is UTC, while the
                // file name uses local time.
                var exceptionInfo = new
                {
                    Message = ex.Message,
                    Type = ex.GetType().ToString(),
                    StackTrace = ex.StackTrace,
                    Source = ex.Source,
                    TargetSite = ex.TargetSite?.ToString(),
                    InnerExceptionMessage = ex.InnerException?.Message,
                    Timestamp = DateTime.UtcNow
                };

                string json = JsonConvert.SerializeObject(exceptionInfo, Newtonsoft.Json.Formatting.Indented);

                File.WriteAllText(filePath, json);

                MessageBox.Show("An exception has occured and Jalridex needs to close.\n\nYou can find the exception log in the logs folder located in the bin folder.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to log exception: " + e.Message);
            }
        }

        private string GenerateLogFileName()
        {
            // Counts every file in the folder, so with three present the name starts Log File 4.
            // Hyphens replace colons, which Windows file names forbid.
            int logFileCount = Directory.GetFiles(_logDirectoryPath).Length + 1;

            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss");

            return $"Log File {logFileCount} {timestamp}.json";
        }
    }
}
