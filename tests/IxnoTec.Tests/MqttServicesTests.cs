/*
 * Tests MqttServices against an in-process MQTTnet broker on a free loopback port. It also checks
 * that MqttSettings saves its connection settings beside the test binaries. The first test follows
 * one client through its whole life: it connects and subscribes, receives injected messages,
 * publishes a command, unsubscribes and disconnects. A publish interceptor on the broker records
 * everything clients send, so the outgoing command can be inspected. The second test changes the
 * static connectedMqttSettings and the process-wide working directory, and its finally block puts
 * the directory back.
 */
using IxnoTec.Models;
using IxnoTec.Services;
using MQTTnet;
using MQTTnet.Server;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace IxnoTec.Tests
{
    /// <summary>
    /// MqttServices against a broker on loopback, started here with MQTTnet.Server.
    /// </summary>
    public class MqttServicesTests
    {
        [Fact]
        public async Task ConnectsSubscribesReceivesJsonPublishesCommandsAndDisconnects()
        {
            // Binding to port 0 and stopping at once gives a port number the OS has just reported
            // as free, which the broker then binds.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var serverFactory = new MqttServerFactory();
            var serverOptions = serverFactory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            using var server = serverFactory.CreateMqttServer(serverOptions);
            var published = new ConcurrentQueue<(string Topic, string Payload)>();
            // Every message that passes through the broker is queued with its payload decoded as
            // UTF-8, including the ones this client publishes. The command check below finds the
            // command in this queue by its topic.
            server.InterceptingPublishAsync += e =>
            {
                published.Enqueue((e.ApplicationMessage.Topic, Encoding.UTF8.GetString(e.ApplicationMessage.Payload)));
                return Task.CompletedTask;
            };
            await server.StartAsync();
            try
            {
                var service = new MqttServices();
                var received = new ConcurrentQueue<MqttServices.MqttMessageReceivedEventArgs>();
                service.MessageReceived += (_, e) => received.Enqueue(e);
                var settings = new MqttConnectionSettings
                {
                    Host = "127.0.0.1",
                    Port = port,
                    ClientId = "ixnotec-test",
                    Topics = new List<MqttTopicSettings> { new MqttTopicSettings { Topic = "gate/tags", QoS = 1 } },
                    CommandTopic = "gate/cmd"
                };

                // A successful connect is expected to return true and also to subscribe to each
                // topic in settings, which IsTopicConnected confirms.
                Assert.True(await service.ConnectMqttConnection(settings));
                Assert.True(service.IsTopicConnected("gate/tags"));

                // The non-JSON payload is sent first. The Assert.Single below shows that
                // MqttServices drops it and raises MessageReceived only for the JSON payload.
                await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                    new MqttApplicationMessageBuilder().WithTopic("gate/tags").WithPayload("not json").Build()));
                await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(
                    new MqttApplicationMessageBuilder().WithTopic("gate/tags").WithPayload("{\"epc\":\"E200\"}").Build()));
                await WaitUntil(() => received.Count > 0);
                // The extra pause lets any late second event arrive, so Assert.Single really
                // proves that only one event was raised.
                await Task.Delay(200);
                var message = Assert.Single(received);
                Assert.Equal(("gate/tags", "{\"epc\":\"E200\"}"), (message.Topic, message.Payload));

                await service.SendReaderStartCommand();
                await WaitUntil(() => published.Any(p => p.Topic == "gate/cmd"));
                // The start command must be JSON with type "start", a commandId of exactly 8
                // characters, and args.command set to true.
                var command = Newtonsoft.Json.Linq.JObject.Parse(published.First(p => p.Topic == "gate/cmd").Payload);
                Assert.Equal("start", (string?)command["type"]);
                Assert.Equal(8, ((string?)command["commandId"])!.Length);
                Assert.True((bool)command["args"]!["command"]!);

                // After unsubscribing, the topic no longer reports as connected, but the client
                // stays connected until the explicit disconnect.
                Assert.True(await service.UnsubscribeFromTopic("gate/tags"));
                Assert.False(service.IsTopicConnected("gate/tags"));
                await service.DisconnectMqttConnection();
                Assert.False(service.IsConnected);
            }
            finally
            {
                await server.StopAsync();
            }
        }

        [Fact]
        public async Task SavedConnectionSettingsLoadBackWhenStartedFromAnotherFolder()
        {
            // The config file is expected next to the test binaries. The working directory is
            // moved elsewhere to show that loading does not depend on it.
            var saved = Path.Combine(AppContext.BaseDirectory, MqttSettings.configFileName);
            var startFolder = Directory.CreateTempSubdirectory("ixnotec-cwd").FullName;
            var previousFolder = Directory.GetCurrentDirectory();
            MqttSettings.connectedMqttSettings = new MqttSettings.ConnectedMqttSettings
            {
                Name = "gate", Protocol = "mqtt://", Host = "127.0.0.1", Port = 1884, ClientId = "ixnotec", Username = "", Password = ""
            };
            try
            {
                await MqttSettings.WriteConfigAsync();
                // Clearing the static settings before the load makes sure the asserted values come
                // from the file.
                MqttSettings.connectedMqttSettings = new MqttSettings.ConnectedMqttSettings();
                Directory.SetCurrentDirectory(startFolder);

                Assert.True(await MqttSettings.LoadConnectedMqttConfigAsync());
                Assert.Equal(("gate", "127.0.0.1", 1884), (MqttSettings.connectedMqttSettings.Name, MqttSettings.connectedMqttSettings.Host, MqttSettings.connectedMqttSettings.Port));
            }
            finally
            {
                // The working directory is restored first, so the temp folder is no longer the
                // current directory when it is deleted.
                Directory.SetCurrentDirectory(previousFolder);
                Directory.Delete(startFolder, true);
                File.Delete(saved);
            }
        }

        /// <summary>
        /// Polls the condition every 20 ms and fails with "timed out" after 10 seconds, because
        /// broker delivery and events arrive asynchronously.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            var end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                await Task.Delay(20);
            }
        }
    }
}
