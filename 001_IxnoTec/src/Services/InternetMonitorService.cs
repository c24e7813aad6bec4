/*
 * Checks reachability of a configured server by sending an HTTP GET every 10 seconds from a timer,
 * through a single shared instance. Start reads the host and port from user settings, then starts
 * the timer and fires one check at once. Any HTTP response counts as connected, and a timeout or
 * any exception counts as disconnected. Only a change of state raises ConnectionStateChanged. When
 * the state changes to connected while MQTT is down, the service asks MqttServices to reconnect on
 * the UI dispatcher. Stop disposes the timer, so a later Start reloads settings.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using IxnoTec.Models;
using IxnoTec.Services;

namespace IxnoTec.Services
{
    public class InternetMonitorService
    {
        private static InternetMonitorService _instance;
        private System.Timers.Timer _connectionTimer;
        private const int CONNECTION_CHECK_INTERVAL = 10000;
        private string _serverHost;
        private int _serverPort;
        
        /// <summary>
        /// Starting at true means a first successful check raises nothing and only a first failure
        /// produces an event.
        /// </summary>
        private bool _isConnected = true; // Default to true to allow initial attempt

        public event Action<object, bool> ConnectionStateChanged;
        
        public bool IsConnected => _isConnected;

        public static InternetMonitorService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InternetMonitorService();
                }
                return _instance;
            }
        }

        public void Start()
        {
            // A second Start while running is ignored, so changed host or port settings are only
            // picked up after Stop.
            if (_connectionTimer != null) return;
            
            SettingsManager<UserSettings> userSettingsManager = new SettingsManager<UserSettings>("UserSettings.json");
            UserSettings userSettings = userSettingsManager.LoadSettings();
            _serverHost = userSettings.ServerHost;
            _serverPort = userSettings.ServerPort;
            
            // The same 10000 ms constant serves as both the polling interval and the per-request
            // timeout passed below.
            _connectionTimer = new System.Timers.Timer(CONNECTION_CHECK_INTERVAL);
            _connectionTimer.Elapsed += ConnectionTimer_Elapsed;
            _connectionTimer.AutoReset = true;
            _connectionTimer.Start();
            
            // Initial check
            _ = CheckConnection(CONNECTION_CHECK_INTERVAL);
        }

        public void Stop()
        {
            if (_connectionTimer != null)
            {
                _connectionTimer.Stop();
                _connectionTimer.Elapsed -= ConnectionTimer_Elapsed;
                _connectionTimer.Dispose();
                _connectionTimer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so checks and the events
        /// they raise do not run on the UI thread.
        /// </summary>
        private void ConnectionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _ = CheckConnection(CONNECTION_CHECK_INTERVAL);
        }

        private async Task CheckConnection(int timeoutMs = 10000)
        {
            try
            {
                // With no host configured the check returns without touching state, so IsConnected
                // keeps its last value.
                if (string.IsNullOrEmpty(_serverHost)) return;
                
                string scheme = _serverPort == 443 ? "https" : "http";
                string url = $"{scheme}://{_serverHost}:{_serverPort}/";
                
                using (var cts = new System.Threading.CancellationTokenSource(timeoutMs))
                using (var client = new HttpClient())
                {
                    // The status code is ignored, so even a 404 or 500 reply counts as reachable.
                    await client.GetAsync(url, cts.Token);
                    UpdateConnectionState(true); // Any response means connected
                }
            }
            catch (TaskCanceledException)
            {
                // Cancellation here comes from the timeout token expiring after timeoutMs.
                UpdateConnectionState(false);
            }
            catch (HttpRequestException)
            {
                UpdateConnectionState(false);
            }
            catch (Exception)
            {
                UpdateConnectionState(false);
            }
        }

        private void UpdateConnectionState(bool isConnected)
        {
            if (_isConnected != isConnected)
            {
                _isConnected = isConnected;
                ConnectionStateChanged?.Invoke(this, isConnected);
                
                // If internet restored, re-attempt MQTT connection if it's not connected
                if (isConnected && !MqttServices.Instance.IsConnected)
                {
                    // InitializeAutoConnection can show error windows, so it is dispatched to the
                    // UI thread instead of running on the timer thread.
                    Application.Current.Dispatcher.InvokeAsync(async () =>
                    {
                        await MqttServices.Instance.InitializeAutoConnection();
                    });
                }
            }
        }
    }
}
