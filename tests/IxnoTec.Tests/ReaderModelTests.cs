/*
 * Drives ReaderModel against a TcpListener on loopback that acts as the reader's end of the
 * connection. A ReaderModel built with only an address connects in the background. The tests
 * accept that connection, then check the connect events, the antenna settings applied to the
 * reader, tag line parsing, and how the model reacts when the peer closes or the connection is
 * forced down. Both tests bind the fixed port 5084; this works because xUnit runs the tests of one
 * class one after another.
 */
using IxnoTec.Models;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace IxnoTec.Tests
{
    /// <summary>
    /// ReaderModel against a reader peer: a TcpListener on the reader port that sends tag lines
    /// (EPC,antenna,peakRssi,seenCount) to the reader stand-in.
    /// </summary>
    public class ReaderModelTests
    {
        /// <summary>
        /// One limit serves both the polling loop and the awaited events, and it is generous
        /// because connecting happens in the background.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The first test reads back antenna 1's power of 27.5 and mode 2 from the reader
        /// configuration.
        /// </summary>
        private static ReaderModel NewReader(string ip) => new ReaderModel(ip)
        {
            ReaderName = "1",
            Station = "Gate A",
            AntennaList = new List<AntennaModel>
            {
                new AntennaModel { AntennaId = 1, Power = 27.5m, IsEnabled = true, Mode = 2 },
                new AntennaModel { AntennaId = 2, Power = 30, IsEnabled = true }
            }
        };

        /// <summary>
        /// Blocking version of the polling wait: it checks every 20 ms and fails once Timeout has
        /// passed.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var end = DateTime.Now + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public async Task ConnectsReadsTagsAndFollowsThePeer()
        {
            // Port 5084 is where a ReaderModel built with only an IP address connects.
            var listener = new TcpListener(IPAddress.Loopback, 5084);
            listener.Start();
            try
            {
                var connected = new TaskCompletionSource<string>();
                var tags = new ConcurrentQueue<TagModel>();
                var reader = NewReader("127.0.0.1");
                // ConnectStatus passes the reader name, which is asserted below to be "1".
                reader.ConnectStatus += model => connected.TrySetResult(model);
                reader.TagRead += read => { foreach (var tag in read) tags.Enqueue(tag); };

                // Blocks until the background connect of the ReaderModel reaches this listener.
                using var peer = listener.AcceptTcpClient();
                Assert.Equal("1", await connected.Task.WaitAsync(Timeout));
                Assert.True(reader.IsConnected);
                WaitUntil(() => reader.IsReading);
                // Power is stored as an index into the capabilities table. The entry found there
                // must be 2750, which is 27.5 × 100 from antenna 1.
                var power = reader.RfidReader.Config.Antennas[1].GetConfig().TransmitPowerIndex;
                Assert.Equal(2750, reader.RfidReader.ReaderCapabilities.TransmitPowerLevelValues[power]);
                // Mode 2 on the antenna model shows up as RF mode table index 2.
                Assert.Equal(2u, reader.RfidReader.Config.Antennas[1].GetRFMode().TableIndex);

                var writer = new StreamWriter(peer.GetStream()) { AutoFlush = true };
                // Each line is EPC,antenna,peakRssi,seenCount. The next line has a space before
                // its first comma, and the assertion below expects the EPC to come through
                // trimmed.
                writer.WriteLine("E28011606000020000000001,1,-45,3");
                writer.WriteLine("E28011606000020000000002 ,2,-60,1");
                WaitUntil(() => tags.Count == 2);

                var first = tags.ToArray()[0];
                // Besides the parsed fields, each tag carries the reader name and station taken
                // from the model.
                Assert.Equal(("E28011606000020000000001", (ushort)1, -45, 3, "1", "Gate A"),
                    (first.EPC, first.ANTENNA, first.RSSI, first.COUNT, first.READER, first.STATION));
                Assert.Equal("E28011606000020000000002", tags.ToArray()[1].EPC);

                // Closing the peer's socket should be enough on its own to bring the reader to
                // disconnected.
                peer.Close();
                WaitUntil(() => !reader.IsConnected);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public async Task ForceDisconnectOfAConnectedReaderReportsSuccessAndAnAbsentReaderNeverConnects()
        {
            var listener = new TcpListener(IPAddress.Loopback, 5084);
            listener.Start();
            try
            {
                var connected = new TaskCompletionSource<string>();
                var disconnected = new TaskCompletionSource<bool>();
                var reader = NewReader("127.0.0.1");
                reader.ConnectStatus += model => connected.TrySetResult(model);
                reader.DisconnectStatus += success => disconnected.TrySetResult(success);
                using var peer = listener.AcceptTcpClient();
                await connected.Task.WaitAsync(Timeout);

                // ForceDisconnect must raise DisconnectStatus with true and leave both the model
                // and its RfidReader disconnected.
                reader.ForceDisconnect();

                Assert.True(await disconnected.Task.WaitAsync(Timeout));
                Assert.False(reader.IsConnected);
                Assert.False(reader.RfidReader.IsConnected);

                // Connect again with an address and port given, as the Reader Settings dialog does.
                var other = new TcpListener(IPAddress.Loopback, 0);
                // Port 0 gives a fresh free port, which Connect receives explicitly instead of the
                // default 5084.
                other.Start();
                try
                {
                    var reconnected = new TaskCompletionSource<string>();
                    // A new TaskCompletionSource and handler are needed because the first one has
                    // already completed.
                    reader.ConnectStatus += model => reconnected.TrySetResult(model);
                    reader.Connect("127.0.0.1", (uint)((IPEndPoint)other.LocalEndpoint).Port);
                    using var otherPeer = await other.AcceptTcpClientAsync().WaitAsync(Timeout);
                    await reconnected.Task.WaitAsync(Timeout);
                    Assert.True(reader.IsConnected);
                }
                finally
                {
                    other.Stop();
                }
            }
            finally
            {
                listener.Stop();
            }

            var absentConnected = false;
            var absent = NewReader("127.0.0.2");
            absent.ConnectStatus += _ => absentConnected = true;
            // RfidReader is created after construction, so the test waits for it before reading
            // its state.
            WaitUntil(() => absent.RfidReader != null);
            // Half a second gives a failed connect time to report; absentConnected must stay
            // false.
            Thread.Sleep(500);
            Assert.False(absentConnected);
            Assert.False(absent.RfidReader.IsConnected);
        }
    }
}
