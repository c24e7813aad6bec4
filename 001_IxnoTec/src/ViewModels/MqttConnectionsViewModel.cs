/*
 * Reads the saved MQTT connections from a JSON file in the working directory and turns each one
 * into a display item for binding. The constructor takes the shared MqttServices instance and
 * starts with an empty observable list, which stays empty until LoadMqttConnections is called.
 * Each item keeps the original connection object as Tag. An item is flagged as connected when the
 * service reports a connection and its name matches the currently connected settings. Any
 * exception is shown through ViewHelper.ShowError instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using IxnoTec.Helpers;
using IxnoTec.Models;
using System.Windows;
using IxnoTec.Services;
namespace IxnoTec.ViewModels
{
    public class MqttConnectionsViewModel
    {
        private const string mqttConfigFilePath = "mqttConfig.json";
        private readonly MqttServices mqttServices;

        public MqttConnectionsViewModel()
        {
            mqttServices = MqttServices.Instance;
            MqttConnectionsList = new ObservableCollection<MqttConnectionDisplayItem>();
            
        }
        public ObservableCollection<MqttConnectionDisplayItem> MqttConnectionsList { get; set; }

        public void LoadMqttConnections()
        {
            try
            {
                // The path has no directory part, so GetDirectoryName returns an empty string and
                // the directory step is skipped; a folder is created only if the constant includes
                // one.
                var directoryPath = Path.GetDirectoryName(mqttConfigFilePath);
                if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
                {
                    Directory.CreateDirectory(directoryPath);
                }

                if (File.Exists(mqttConfigFilePath))
                {
                    var json = File.ReadAllText(mqttConfigFilePath);
                    var mqttConfigurationModel =
                        JsonConvert.DeserializeObject<MqttConfigurationModel>(json);
                    // A missing file, a null deserialization result or a null Connections list
                    // leaves the current items untouched, because the list is cleared only when
                    // new data is present.
                    if (mqttConfigurationModel?.Connections != null)
                    {
                        MqttConnectionsList.Clear();
                        foreach (var connection in mqttConfigurationModel.Connections)
                        {
                            // Example: name "Lab", host "broker", port 1883 gives "Lab -
                            // broker:1883". Matching uses the name alone, so two saved connections
                            // with the same name would both show as connected.
                            MqttConnectionsList.Add(new MqttConnectionDisplayItem
                            {
                                Name = $"{connection.Name} - {connection.Host}:{connection.Port}",
                                Tag = connection,
                                ClientId = $"Client Id: {connection.ClientId}",
                                LockVisibility = (mqttServices.IsConnected && MqttSettings.connectedMqttSettings.Name == connection.Name) ? Visibility.Visible : Visibility.Hidden,
                                IsConnected = (mqttServices.IsConnected && MqttSettings.connectedMqttSettings.Name == connection.Name)
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }
    }
}
