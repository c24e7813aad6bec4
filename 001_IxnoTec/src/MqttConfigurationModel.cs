/*
 * Plain data classes that System.Text.Json fills from configuration: a list of connection entries,
 * each holding a broker endpoint, credentials and a list of topic and QoS pairs. CommandTopic is
 * excluded from serialization, so it keeps its initializer value unless code sets it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxnoTec
{
    /// <summary>
    /// Configuration model for MQTT connections.
    /// </summary>
    public class MqttConfigurationModel
    {
        /// <summary>
        /// The initializer stays in place when the key is absent, so the list is empty rather than
        /// null; an explicit JSON null would still replace it.
        /// </summary>
        [JsonPropertyName("Connections")]
        public List<MqttConnectionSettings> Connections { get; set; } = new();
    }

    /// <summary>
    /// Represents individual MQTT connection configuration.
    /// </summary>
    public class MqttConnectionSettings
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("protocol")]
        public string? Protocol { get; set; }

        [JsonPropertyName("host")]
        public string? Host { get; set; }

        /// <summary>
        /// An int with no initializer, so a missing "port" key leaves it at 0.
        /// </summary>
        [JsonPropertyName("port")]
        public int Port { get; set; }

        [JsonPropertyName("clientId")]
        public string? ClientId { get; set; }

        [JsonPropertyName("username")]
        public string? Username { get; set; }

        [JsonPropertyName("password")]
        public string? Password { get; set; }

        /// <summary>
        /// Defaults to an empty list, so a connection without "topics" can be iterated without a
        /// null check.
        /// </summary>
        [JsonPropertyName("topics")]
        public List<MqttTopicSettings> Topics { get; set; } = new();

        // Command topic for all machines/devices (hardcoded)
        [JsonIgnore]
        public string CommandTopic { get; set; } = "/receiving/receiving/mgmtcmd";
    }

    /// <summary>
    /// Represents topic and QoS settings.
    /// </summary>
    public class MqttTopicSettings
    {
        [JsonPropertyName("topic")]
        public string? Topic { get; set; }

        /// <summary>
        /// A missing "qos" key leaves this at 0.
        /// </summary>
        [JsonPropertyName("qos")]
        public int QoS { get; set; }
    }
}
