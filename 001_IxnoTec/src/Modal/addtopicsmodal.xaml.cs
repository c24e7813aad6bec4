/*
 * Dialog code that adds one topic subscription to the given connection. The constructor reads
 * mqttConfig.json into its own copy of the configuration. On add, the topic and QoS are validated,
 * checked against the connection's existing topics, and subscribed through the shared MqttServices
 * client. Only after a successful subscribe is the topic added to the connection object and the
 * matching stored entry replaced, after which the file is rewritten. The connection object is the
 * caller's reference, so the caller sees the new topic as well.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using IxnoTec.Services;
using System.Windows;
using System.Windows.Controls;
using IxnoTec.Helpers;
using MQTTnet.Protocol;

namespace IxnoTec.Modal
{
    public partial class AddTopicsModal
    {
        private const string mqttConfigFilePath = "mqttConfig.json";
        private readonly MqttServices _mqttServices;
        /// <summary>
        /// This starts empty and is replaced by the deserialized file whenever mqttConfig.json
        /// exists.
        /// </summary>
        private MqttConfigurationModel _configuration;
        private MqttConnectionSettings _currentConnection;

        public AddTopicsModal(MqttServices mqttServices, MqttConnectionSettings currentConnection)
        {
            InitializeComponent();
            _mqttServices = mqttServices;
            _currentConnection = currentConnection;
            _configuration = new MqttConfigurationModel();
            // Read and parse errors are not caught here, so they propagate out of the constructor.
            if (File.Exists(mqttConfigFilePath))
            {
                var json = File.ReadAllText(mqttConfigFilePath);
                _configuration = Newtonsoft.Json.JsonConvert.DeserializeObject<MqttConfigurationModel>(json);
            }
        }

        /// <summary>
        /// Write errors are shown to the user and not rethrown, so the add flow still reports
        /// success and closes afterwards.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                var json = JsonConvert.SerializeObject(_configuration, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(mqttConfigFilePath, json);
            }
            catch (Exception ex)
            {
                IxnoTec.Helpers.ViewHelper.ShowError(new Exception("Failed to save configuration: " + ex.Message));
            }
        }

        /// <summary>
        /// As an async void event handler, this method's try/catch is the only place that handles
        /// exceptions from the awaited subscribe.
        /// </summary>
        private async void AddButton_Clicked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (_currentConnection == null)
                {
                    System.Windows.MessageBox.Show("No MQTT connection selected.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                string topic = ((TextBox)this.FindName("Topic"))?.Text;
                var selectedItem = ((ComboBox)this.FindName("Qos"))?.SelectedItem as ComboBoxItem;

                if (string.IsNullOrWhiteSpace(topic))
                {
                    System.Windows.MessageBox.Show("Please enter a topic name", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                if (selectedItem == null)
                {
                    System.Windows.MessageBox.Show("Please select a QoS level", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The selected item's text must be a number; for example, "1" gives QoS 1, which
                // is passed to the subscribe call.
                int qos = int.Parse(selectedItem.Content.ToString());

                var newTopic = new MqttTopicSettings
                {
                    Topic = topic,
                    QoS = qos
                };

                // Check if topic already exists
                if (_currentConnection.Topics.Any(t => t.Topic == topic))
                {
                    System.Windows.MessageBox.Show("This topic is already subscribed.", "Duplicate Topic",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // Without a live client nothing is subscribed or saved.
                if (_mqttServices.IsConnected)
                {
                    // Subscribe to the topic
                    if (await _mqttServices.SubscribeToTopic(topic, qos))
                    {
                        // The topic is added only after the broker subscription succeeds, so the
                        // stored list follows the subscriptions that actually exist.
                        _currentConnection.Topics.Add(newTopic);
                        // Update configuration
                        var connection = _configuration.Connections.FirstOrDefault(c => c.Name == _currentConnection.Name);
                        // Replacing by index puts the caller's connection object, new topic
                        // included, at its old position in the loaded list. A connection not found
                        // in the file is not added, although the file is still rewritten.
                        if (connection != null)
                        {
                            int index = _configuration.Connections.IndexOf(connection);
                            _configuration.Connections[index] = _currentConnection;
                        }
                        SaveConfiguration();

                        System.Windows.MessageBox.Show("Successfully subscribed to topic!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        // A true result tells the ShowDialog caller that a topic was added.
                        DialogResult = true;
                        this.Close();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Failed to subscribe to topic. Please check your connection and try again.", "Subscription Failed", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("MQTT client is not connected. Please ensure you are connected before adding topics.", "Connection Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
            }
        }


        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
