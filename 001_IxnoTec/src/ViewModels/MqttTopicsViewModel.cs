/*
 * Shows the topics of one MQTT connection settings object and writes that object back into the
 * shared JSON configuration file. The caller supplies the service and the connection. LoadTopics
 * rebuilds TopicsList from the connection's Topics and asks the service, topic by topic, whether
 * each one is connected. SaveConfiguration reads the whole file, replaces the stored connection
 * that has the same name, and rewrites the file indented, so the other connections are kept. On
 * failure it wraps only the message in a new exception and shows it through ViewHelper.
 */
using IxnoTec.Helpers;
using IxnoTec.Services;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;

namespace IxnoTec.ViewModels
{
    public class MqttTopicsViewModel
    {
        public const string mqttConfigFilePath = "mqttConfig.json";
        public readonly MqttServices mqttServices;
        public MqttConnectionSettings currentConnection;

        public MqttTopicsViewModel(MqttServices mqttServices,
            MqttConnectionSettings connection)
        {
            this.mqttServices = mqttServices;
            this.currentConnection = connection;
            TopicsList = new ObservableCollection<TopicDisplayItem>();
        }
        public ObservableCollection<TopicDisplayItem> TopicsList { get; set; }

        public void LoadTopics()
        {
            // Clearing first makes repeated calls rebuild the list instead of appending
            // duplicates.
            TopicsList.Clear();

            foreach (var topic in currentConnection.Topics)
            {
                TopicsList.Add(new TopicDisplayItem
                {
                    Topic = topic.Topic,
                    QoS = topic.QoS,
                    QoSDisplay = $"QoS: {topic.QoS}",
                    IsConnected = mqttServices.IsTopicConnected(topic.Topic)
                });
            }
        }

        public void SaveConfiguration()
        {
            try
            {
                // Load existing configuration
                var configuration = new MqttConfigurationModel();
                if (File.Exists(mqttConfigFilePath))
                {
                    string existingJson = File.ReadAllText(mqttConfigFilePath);
                    configuration = JsonConvert.DeserializeObject<MqttConfigurationModel>(existingJson);
                }

                // Update the current connection
                var existingConnection = configuration.Connections.FirstOrDefault(c => c.Name == currentConnection.Name);
                // If no stored connection has the same name, nothing is added, so the file is
                // rewritten without the current connection.
                if (existingConnection != null)
                {
                    int index = configuration.Connections.IndexOf(existingConnection);
                    // Replacing at the same index keeps the order of connections in the file.
                    configuration.Connections[index] = currentConnection;
                }

                // Serialize and save the updated configuration
                var updatedJson = JsonConvert.SerializeObject(configuration, Formatting.Indented);
                File.WriteAllText(mqttConfigFilePath, updatedJson);
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(new Exception($"Failed to save configuration: {ex.Message}"));
            }
        }
        /// <summary>
        /// A flat, bindable row for one topic; QoSDisplay holds a preformatted label, so QoS 1
        /// becomes "QoS: 1".
        /// </summary>
        public class TopicDisplayItem
        {
            public string Topic { get; set; }
            public int QoS { get; set; }
            public string QoSDisplay { get; set; }
            public bool IsConnected { get; set; }
        }
    }
}
