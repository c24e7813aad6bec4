/*
 * Keeps one process-wide MQTT connection setting in static state, stored as mqttSettings.json
 * beside the executing assembly. LoadConnectedMqttConfigAsync parses that file through Newtonsoft
 * dynamic access and copies each field into the shared instance, swapping in defaults on any
 * failure. WriteConfigAsync serializes the same instance with System.Text.Json under a
 * ConnectedMqttSettings key, the shape the loader reads back.
 */
using System.Text.Json.Serialization;
using IxnoTec.Helpers;
using Newtonsoft.Json.Linq;

namespace IxnoTec.Models;

public class MqttSettings
{
    /// <summary>
    /// A successful load changes this instance in place, but a failed load replaces it, so
    /// references taken earlier then keep the old values.
    /// </summary>
    [JsonPropertyName("ConnectedMqttSettings")] public static ConnectedMqttSettings connectedMqttSettings { get; set; }

    public static readonly string configFileName;

    static MqttSettings()
    {
        configFileName = @"mqttSettings.json";
        connectedMqttSettings = new ConnectedMqttSettings();
    }

    public async static Task<bool> LoadConnectedMqttConfigAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        try
        {
            // Read from beside the executing assembly, where WriteConfigAsync writes.
            string filePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!, configFileName);
            var jsonContent = await File.ReadAllTextAsync(filePath, cancellationToken);
            // With dynamic access, a missing ConnectedMqttSettings object throws at the first
            // property read and ends in the catch. The JsonPropertyName attributes play no part in
            // this parsing.
            dynamic jsonSettings = JObject.Parse(jsonContent);

            connectedMqttSettings.Name = jsonSettings.ConnectedMqttSettings.Name;
            connectedMqttSettings.Protocol = jsonSettings.ConnectedMqttSettings.Protocol;
            connectedMqttSettings.Host = jsonSettings.ConnectedMqttSettings.Host;
            connectedMqttSettings.Port = jsonSettings.ConnectedMqttSettings.Port;
            connectedMqttSettings.ClientId = jsonSettings.ConnectedMqttSettings.ClientId;
            connectedMqttSettings.Username = jsonSettings.ConnectedMqttSettings.Username;
            connectedMqttSettings.Password = jsonSettings.ConnectedMqttSettings.Password;

            return true;
        }
        catch (Exception e)
        {
            connectedMqttSettings = new ConnectedMqttSettings
            {
                Name = "",
                Protocol = "mqtt://",
                Host = "",
                Port = 1883,
                ClientId = "",
                Username = "",
                Password = ""
            };

            ViewHelper.ShowError(e);
            // False tells the caller that the file was not applied; the error has already been
            // shown.
            return false;
        }
    }


    public async static Task<bool> WriteConfigAsync(CancellationToken cancellationToken = default(CancellationToken))
    {
        string filePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!, configFileName);
        // The anonymous wrapper puts the static property under a ConnectedMqttSettings key,
        // because the serializer skips static members. Write errors propagate, so the method
        // returns true whenever it returns at all.
        string jsonString = System.Text.Json.JsonSerializer.Serialize(new { ConnectedMqttSettings = connectedMqttSettings });
        await File.WriteAllTextAsync(filePath, jsonString, cancellationToken);

        return true;
    }


    public class ConnectedMqttSettings
    {
        [JsonPropertyName("Name")] public string Name { get; set; }
        [JsonPropertyName("Protocol")] public string Protocol { get; set; }
        [JsonPropertyName("Host")] public string Host { get; set; }
        [JsonPropertyName("Port")] public int Port { get; set; }
        [JsonPropertyName("ClientId")] public string ClientId { get; set; }
        [JsonPropertyName("Username")] public string Username { get; set; }
        [JsonPropertyName("Password")] public string Password { get; set; }
    }
}
