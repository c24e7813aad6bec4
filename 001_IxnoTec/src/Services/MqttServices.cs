/*
 * Wraps one MQTTnet client, reached through Instance, for connecting, subscribing, receiving and
 * publishing. InitializeAutoConnection takes the first entry in mqttConfig.json and records it in
 * MqttSettings.connectedMqttSettings. It then calls ConnectMqttConnection, which connects, stores
 * the command topic and subscribes to each configured topic. Incoming messages are filtered to
 * JSON-looking text and raised again as MessageReceived. Client connect and disconnect callbacks
 * become ConnectionStateChanged. subscribedTopics records successful subscriptions for
 * IsTopicConnected. SendReaderStartCommand works only after a connection has set the command
 * topic.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace IxnoTec.Services
{
    public class MqttServices
    {
        /// <summary>
        /// Payload holds the trimmed UTF-8 text, and Timestamp holds the local time the message was
        /// handled, not any time sent by the broker.
        /// </summary>
        public class MqttMessageReceivedEventArgs : EventArgs
        {
            public string Topic { get; set; }
            public string Payload { get; set; }
            public DateTime Timestamp { get; set; }
        }

        private const string mqttConfigFilePath = "mqttConfig.json";
        private IMqttClient mqttClient;
        private MqttClientFactory mqttFactory;
        private MqttClientOptions options;
        /// <summary>
        /// Topic filters whose subscription the broker granted, matched by exact string; it is
        /// cleared only by DisconnectMqttConnection, not when the connection drops unexpectedly.
        /// </summary>
        private HashSet<string> subscribedTopics;
        /// <summary>
        /// Stays empty until a connection succeeds with a command topic; while it is empty,
        /// SendReaderStartCommand publishes nothing.
        /// </summary>
        private string _commandTopic = "";


        public event EventHandler<MqttMessageReceivedEventArgs> MessageReceived;
        public event Action<object, bool> ConnectionStateChanged;

        public MqttServices()
        {
            mqttFactory = new MqttClientFactory();
            mqttClient = mqttFactory.CreateMqttClient();
            // Handlers are attached once to this single client, so they keep working across later
            // disconnects and reconnects.
            mqttClient.ApplicationMessageReceivedAsync += HandleMessageReceived;
            mqttClient.DisconnectedAsync += HandleDisconnected;
            mqttClient.ConnectedAsync += HandleConnected;
            subscribedTopics = new HashSet<string>();
        }

        public async Task InitializeAutoConnection()
        {
            try
            {
                if (File.Exists(mqttConfigFilePath))
                {
                    string jsonContent = File.ReadAllText(mqttConfigFilePath);
                    var config = JsonConvert.DeserializeObject<MqttConfigurationModel>(jsonContent);
                    // A missing file, a null result or an empty list leaves the client untouched
                    // without any message.
                    if (config?.Connections != null && config.Connections.Any())
                    {
                        // Only the first configured connection is used; any further entries are
                        // ignored.
                        var c = config.Connections.First();
                        var originalSettings = new MqttConnectionSettings
                        {
                            Name = c.Name,
                            Host = c.Host,
                            Port = c.Port,
                            ClientId = c.ClientId,
                            Username = c.Username,
                            Password = c.Password,
                            Topics = c.Topics,
                            CommandTopic = c.CommandTopic
                        };
                        // Set before connecting, so the static record reflects this entry even
                        // when the connection attempt then fails; topics and command topic are not
                        // copied into it.
                        MqttSettings.connectedMqttSettings = new MqttSettings.ConnectedMqttSettings
                        {
                            Name = c.Name,
                            Host = c.Host,
                            Port = c.Port,
                            ClientId = c.ClientId,
                            Username = c.Username,
                            Password = c.Password
                        };
                        await ConnectMqttConnection(originalSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                // File or JSON errors are both logged and shown to the user.
                ViewHelper.ShowError(ex);
            }
        }

        public async Task HandleMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                // Convert raw bytes to string to detect any MQTT control/protocol messages
                string rawPayload = Encoding.UTF8.GetString(e.ApplicationMessage.Payload).Trim();

                // Silently drop anything that is not a JSON object or array
                if (!rawPayload.StartsWith("{") && !rawPayload.StartsWith("["))
                {
                    return;
                }

                var eventArgs = new MqttMessageReceivedEventArgs
                {
                    Topic = e.ApplicationMessage.Topic,
                    Payload = rawPayload,
                    Timestamp = DateTime.Now
                };

                // Subscribers run on the thread pool and must marshal any UI work themselves.
                // Awaiting the task holds the client's handler until every subscriber returns, and
                // subscriber exceptions surface here and are logged.
                await Task.Run(() =>
                {
                    MessageReceived?.Invoke(this, eventArgs);
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private Task HandleConnected(MqttClientConnectedEventArgs args)
        {
            // Invoked from the MQTT client's callback, not from the UI thread.
            ConnectionStateChanged?.Invoke(this, true);
            return Task.CompletedTask;
        }

        private Task HandleDisconnected(MqttClientDisconnectedEventArgs args)
        {
            ConnectionStateChanged?.Invoke(this, false);
            return Task.CompletedTask;
        }

        public async Task<bool> ConnectMqttConnection(MqttConnectionSettings settings)
        {
            try
            {
                var builder = new MqttClientOptionsBuilder()
                 .WithTcpServer(settings.Host, settings.Port)
                 .WithClientId(settings.ClientId)
                 .WithProtocolVersion(MqttProtocolVersion.V311);

                if (!string.IsNullOrEmpty(settings.Username))
                {
                    builder.WithCredentials(settings.Username, settings.Password);
                }

                options = builder.Build();

                await mqttClient.ConnectAsync(options);

                // Store command topic for use in SendReaderStartCommand
                _commandTopic = settings.CommandTopic ?? "";

                if (settings.Topics != null)
                {
                    foreach (var topic in settings.Topics)
                    {
                        // Subscriptions run one at a time, and a refused one does not stop the
                        // loop; only exceptions show an error, while a refusal just returns false.
                        await SubscribeToTopic(topic.Topic, topic.QoS);
                    }
                }
                // Reports the connection alone; subscription outcomes do not affect this result.
                return mqttClient.IsConnected;
            }
            catch (Exception ex)
            {
                // Every failure shows the same fixed message, and the exception itself is neither
                // logged nor shown.
                CustomMessageBox.MaterialMessageBox.ShowError("Unable to connect mqtt");
                return false;
            }
        }

        public async Task DisconnectMqttConnection()
        {
            try
            {
                if (mqttClient.IsConnected)
                {
                    await mqttClient.DisconnectAsync(MqttClientDisconnectOptionsReason.NormalDisconnection);
                    // Only cleared when a connection existed to close.
                    subscribedTopics.Clear();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        public async Task<bool> SubscribeToTopic(string topic, int qos)
        {
            try
            {
                if (!mqttClient.IsConnected)
                {
                    // Thrown into this method's own catch, so callers see an error dialog and get
                    // false.
                    throw new Exception("MQTT client is not connected");
                }

                var subscribeOptions = new MqttClientSubscribeOptionsBuilder()
                    .WithTopicFilter(f =>
                    {
                        f.WithTopic(topic);
                        // qos is cast without a range check; the broker levels are 0, 1 and 2.
                        f.WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qos);
                    })
                    .Build();

                var result = await mqttClient.SubscribeAsync(subscribeOptions);
                // Granted codes 0 to 2 are the only values at or below GrantedQoS2, and failure
                // codes start at 0x80. A broker granting QoS 1 for a QoS 2 request still counts as
                // success.
                bool success = result.Items.All(x => x.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2);

                if (success)
                {
                    subscribedTopics.Add(topic);
                }

                return success;
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
                return false;
            }
        }

        public async Task<bool> UnsubscribeFromTopic(string topic)
        {
            try
            {
                if (!mqttClient.IsConnected)
                {
                    throw new Exception("MQTT client is not connected");
                }

                var unsubscribeOptions = new MqttClientUnsubscribeOptionsBuilder()
                    .WithTopicFilter(topic)
                    .Build();

                var result = await mqttClient.UnsubscribeAsync(unsubscribeOptions);
                // Success is the lowest code, so this accepts only items that are exactly Success.
                bool success = result.Items.All(x => x.ResultCode <= MqttClientUnsubscribeResultCode.Success);

                if (success)
                {
                    subscribedTopics.Remove(topic);
                }

                return success;
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
                return false;
            }
        }

        public bool IsTopicConnected(string topic)
        {
            // The connection check hides entries left in the set after an unexpected disconnect.
            return mqttClient.IsConnected && subscribedTopics.Contains(topic);
        }

        /// <summary>
        /// Publish a JSON payload to the given MQTT topic.
        /// </summary>
        public async Task PublishMessage(string topic, string payload)
        {
            try
            {
                if (!mqttClient.IsConnected)
                {
                    // The message is dropped rather than queued, and this is logged, not shown.
                    LogHelper.LogWrite("PublishMessage: MQTT not connected, skipping publish.");
                    return;
                }
                var msg = new MqttApplicationMessageBuilder()
                    .WithTopic(topic)
                    .WithPayload(payload)
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                    .Build();
                await mqttClient.PublishAsync(msg);
                LogHelper.LogWrite($"PublishMessage: topic={topic} payload={payload}");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        public async Task SendReaderStartCommand()
        {
            if (string.IsNullOrEmpty(_commandTopic))
            {
                LogHelper.LogWrite("SendReaderStartCommand: CommandTopic not configured, skipping.");
                return;
            }

            // Format: { "type": "start", "commandId": "<8-char random>", "args": { "command": true } }
            var commandId = Guid.NewGuid().ToString("N").Substring(0, 8);
            var args = new
            {
                type       = "start",
                commandId  = commandId,
                args       = new { command = true }
            };
            // Anonymous-type property names serialize exactly as written, which produces the field
            // names in the format above.
            var json = JsonConvert.SerializeObject(args);
            await PublishMessage(_commandTopic, json);
        }

        /// <summary>
        /// Reports false when no client exists, instead of throwing.
        /// </summary>
        public bool IsConnected => mqttClient?.IsConnected ?? false;

        public static MqttServices _instance;
        /// <summary>
        /// Pages and services here use this shared instance; an object built with the public
        /// constructor would have its own client and its own events.
        /// </summary>
        public static MqttServices Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MqttServices();
                }
                return _instance;
            }
        }
    }
}
