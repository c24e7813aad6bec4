/*
 * Stores one settings object of type T as JSON in a file under the user's roaming application data
 * folder. The path is fixed in the constructor, so each instance manages exactly one file.
 * LoadSettings returns null until a file exists, so callers must handle null before the first
 * SaveSettings.
 */
using System.IO;
using System.Text.Json;

namespace IxnoTec.Services
{

    public class SettingsManager<T> where T : class
    {
        private readonly string _filePath;

        public SettingsManager(string fileName)
        {
            _filePath = GetLocalFilePath(fileName);
        }

        private string GetLocalFilePath(string fileName)
        {
            // ApplicationData is the roaming folder, not LocalApplicationData.
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // If fileName is an absolute path, Path.Combine returns it unchanged and the
            // application data folder is not used.
            return Path.Combine(appDataPath, fileName);
        }

        public T LoadSettings()
        {
            if (File.Exists(_filePath))
            {
                var json = File.ReadAllText(_filePath);
                var options = new JsonSerializerOptions
                {
                    AllowTrailingCommas = true // Allow trailing commas in the JSON
                };
                // Malformed JSON throws JsonException to the caller, and a file that holds only
                // null also yields null.
                return JsonSerializer.Deserialize<T>(json, options); // Specify the options
            }
            return null;
        }

        public void SaveSettings(T settings)
        {
            // Default options are used, so the file is written as compact JSON with property names
            // as declared.
            var json = JsonSerializer.Serialize(settings);

            try
            {
                // WriteAllText creates the file when it is missing and overwrites it completely
                // when it exists.
                File.WriteAllText(_filePath, json);

            }
            catch (FileNotFoundException ex)
            {
                using (var file = File.Create(_filePath))
                {
                    File.WriteAllText(_filePath, json);
                }
            }

        }
    }
}
