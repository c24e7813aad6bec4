/*
 * Exercises three helpers against the real file system and network. SettingsManager writes an
 * object as JSON under the user's ApplicationData folder and reads it back. LogHelper appends
 * lines to a separate dated file for each kind of log under the app base directory. PingHelper
 * reports whether a TCP port accepts a connection. Each test deletes what it creates or tags its
 * data with a fresh GUID, so repeated runs don't read each other's results.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace IxnoTec.Tests
{
    public class HelperTests
    {
        [Fact]
        public void SettingsManagerSavesAndLoadsAndGivesNullForAMissingFile()
        {
            // The GUID gives each run its own file name, so the first load below is sure to find
            // no file.
            var fileName = $"IxnoTec.Tests.{Guid.NewGuid():N}.json";
            var manager = new SettingsManager<UserSettings>(fileName);
            // Rebuilds the path SettingsManager is expected to use, so the finally block can
            // delete the file.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            try
            {
                // No file exists yet, so the load must return null rather than throw.
                Assert.Null(manager.LoadSettings());

                manager.SaveSettings(new UserSettings { AutoMarkSoldIntervalSeconds = 42 });

                // A second manager instance shows the value was read from disk, not kept in memory
                // by the first one.
                Assert.Equal(42, new SettingsManager<UserSettings>(fileName).LoadSettings().AutoMarkSoldIntervalSeconds);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EachLogAppendsALineToItsOwnDailyFile()
        {
            // The expected path is base directory, folder, then "Log-dd-MM-yyyy.txt"; on 5 March
            // 2024 the general log would be "General Logs\Log-05-03-2024.txt".
            string LogFile(string folder) => AppContext.BaseDirectory + folder + @"\" + "Log-" + DateTime.Today.ToString("dd-MM-yyyy") + ".txt";
            // A missing file gives an empty array, so the assertion fails with a clear message
            // instead of an IO exception.
            string[] Lines(string folder) => File.Exists(LogFile(folder)) ? File.ReadAllLines(LogFile(folder)) : Array.Empty<string>();
            // The daily files gather lines from every run, so the marker picks out this run's
            // lines.
            var marker = Guid.NewGuid().ToString("N");

            LogHelper.LogWrite("general " + marker);
            LogHelper.LogError(new InvalidOperationException("error " + marker));
            LogHelper.LogIntegration("{\"request\":\"" + marker + "\"}", true);
            LogHelper.LogIntegration("{\"response\":\"" + marker + "\"}", false);

            Assert.Contains(Lines("General Logs"), l => l.EndsWith(": general " + marker));
            Assert.Contains(Lines("Error Logs"), l => l.Contains("InvalidOperationException: error " + marker));
            // An error is written only to the error file, not also to the general log.
            Assert.DoesNotContain(Lines("General Logs"), l => l.Contains("error " + marker));
            // The bool chooses the direction label: true writes "Outgoing Request" and false
            // writes "Incoming Response".
            Assert.Contains(Lines("Integration Logs"), l => l.EndsWith(" Outgoing Request: {\"request\":\"" + marker + "\"}"));
            Assert.Contains(Lines("Integration Logs"), l => l.EndsWith(" Incoming Response: {\"response\":\"" + marker + "\"}"));
        }

        [Fact]
        public void PingHostIsTrueForAListeningPortAndFalseForAClosedOne()
        {
            // Port 0 lets the OS choose a free port, which is read back on the next lines.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                Assert.True(PingHelper.PingHost("127.0.0.1", port));
            }
            finally
            {
                listener.Stop();
            }
            // After Stop nothing listens on the port, so the connection is refused and PingHost
            // must return false.
            Assert.False(PingHelper.PingHost("127.0.0.1", port));
        }
    }
}
