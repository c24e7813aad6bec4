// Stand-in for the Zebra RFID3 reader SDK (Symbol.RFID3), a device SDK that no package registry
// serves. It has only the members IxnoTec calls. Instead of a real reader it talks to a reader
// peer over TCP, one text line per message:
//   EPC,antenna,peakRssi,seenCount   one tag read, e.g. "E2801160600002,1,-45,3"
//   ANTENNA,id,0|1                   antenna id is disconnected (0) or connected (1)
// Tag lines are kept only while an inventory runs (between Perform and Stop). Antennas the peer
// has not reported on count as connected.

using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using Symbol.RFID3.Events;

namespace Symbol.RFID3
{
    public class RFIDReader : IDisposable
    {
        private readonly object _sync = new object();
        private readonly uint _timeout;
        private TcpClient? _client;
        private volatile bool _isConnected;
        private volatile bool _inventoryRunning;

        internal readonly ConcurrentQueue<TagData> Tags = new ConcurrentQueue<TagData>();
        internal readonly ConcurrentDictionary<ushort, bool> AntennaConnected = new ConcurrentDictionary<ushort, bool>();

        /// <param name="timeout">Connect timeout in milliseconds; 0 means 5 seconds.</param>
        public RFIDReader(string hostName, uint port, uint timeout)
        {
            HostName = hostName;
            Port = port;
            _timeout = timeout;
            Config = new ReaderConfig(this);
            Actions = new ReaderActions(this);
        }

        public string HostName { get; }
        public uint Port { get; }
        public bool IsConnected => _isConnected;
        public ReaderCapabilities ReaderCapabilities { get; } = new ReaderCapabilities();
        public ReaderConfig Config { get; }
        public ReaderActions Actions { get; }
        public ReaderEvents Events { get; } = new ReaderEvents();

        /// <summary>Opens the TCP connection and starts the background read loop.</summary>
        public void Connect()
        {
            var client = new TcpClient();
            try
            {
                using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(_timeout > 0 ? _timeout : 5000));
                client.ConnectAsync(HostName, (int)Port, cts.Token).AsTask().GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is SocketException || e is OperationCanceledException)
            {
                client.Dispose();
                throw new OperationFailureException(RFIDResults.RFID_CONNECTION_FAILED,
                    $"Could not connect to {HostName}:{Port}: {e.Message}");
            }

            lock (_sync)
            {
                _client = client;
                _isConnected = true;
            }
            new Thread(() => ReadLoop(client)) { IsBackground = true, Name = "RFID3 stand-in reader" }.Start();
        }

        /// <summary>Closes the connection without raising READER_DISCONNECT_EVENT.</summary>
        public void Disconnect()
        {
            TcpClient? client;
            lock (_sync)
            {
                client = _client;
                _client = null;
                _isConnected = false;
            }
            _inventoryRunning = false;
            client?.Dispose();
        }

        public void Dispose()
        {
            Disconnect();
        }

        internal void SetInventory(bool running)
        {
            if (!_isConnected)
            {
                throw new InvalidUsageException("The reader is not connected.");
            }
            _inventoryRunning = running;
            Events.RaiseStatus(this, running ? STATUS_EVENT_TYPE.INVENTORY_START_EVENT : STATUS_EVENT_TYPE.INVENTORY_STOP_EVENT);
        }

        private void ReadLoop(TcpClient client)
        {
            try
            {
                using var reader = new StreamReader(client.GetStream());
                string? line;
                while ((line = reader.ReadLine()) != null)
                {
                    HandleLine(line);
                }
            }
            catch (IOException)
            {
            }
            catch (InvalidOperationException)
            {
                // Includes ObjectDisposedException after Disconnect.
            }

            lock (_sync)
            {
                if (!ReferenceEquals(_client, client))
                {
                    return; // Closed by Disconnect (or replaced by a newer Connect).
                }
                _client = null;
                _isConnected = false;
            }
            _inventoryRunning = false;
            client.Dispose();
            Events.RaiseStatus(this, STATUS_EVENT_TYPE.READER_DISCONNECT_EVENT);
        }

        private void HandleLine(string line)
        {
            var parts = line.Trim().Split(',');
            if (parts.Length == 3 && parts[0] == "ANTENNA")
            {
                if (ushort.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id))
                {
                    AntennaConnected[id] = parts[2].Trim() == "1";
                }
            }
            else if (parts.Length == 4 && _inventoryRunning
                && ushort.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var antenna)
                && short.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var rssi)
                && int.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out var count))
            {
                Tags.Enqueue(new TagData { TagID = parts[0].Trim(), AntennaID = antenna, PeakRSSI = rssi, TagSeenCount = count });
                Events.RaiseRead(this);
            }
        }
    }

    public class ReaderCapabilities
    {
        /// <summary>
        /// Both values are fixed text, whereas the SDK reports the connected reader's model and
        /// firmware.
        /// </summary>
        public string ModelName => "RFID3 stand-in";
        public string FirwareVersion => "0.0";

        /// <summary>Transmit power table in hundredths of a dBm: 10.00 to 30.00 dBm in 0.10 dBm steps.</summary>
        public int[] TransmitPowerLevelValues { get; } = Enumerable.Range(0, 201).Select(i => 1000 + i * 10).ToArray();
    }

    public class ReaderConfig
    {
        internal ReaderConfig(RFIDReader reader)
        {
            Antennas = new AntennaCollection(reader);
        }

        public AntennaCollection Antennas { get; }
    }

    public class AntennaCollection
    {
        private readonly RFIDReader _reader;
        private readonly ConcurrentDictionary<ushort, Antenna> _antennas = new ConcurrentDictionary<ushort, Antenna>();

        internal AntennaCollection(RFIDReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Every reader gets the same four antennas here, whereas the SDK lists the antennas the
        /// connected reader actually has.
        /// </summary>
        public ushort[] AvailableAntennas { get; } = { 1, 2, 3, 4 };

        public Antenna this[ushort antennaId] => _antennas.GetOrAdd(antennaId, id => new Antenna(_reader, id));
    }

    /// <summary>One antenna. Get* return copies; changes reach the antenna only through Set*.</summary>
    public class Antenna
    {
        private readonly RFIDReader _reader;
        private readonly ushort _id;
        private AntennaConfig _config = new AntennaConfig();
        private SingulationControl _singulationControl = new SingulationControl();
        private RFMode _rfMode = new RFMode();

        internal Antenna(RFIDReader reader, ushort id)
        {
            _reader = reader;
            _id = id;
        }

        public AntennaPhysicalProperties GetPhysicalProperties()
        {
            var connected = !_reader.AntennaConnected.TryGetValue(_id, out var value) || value;
            return new AntennaPhysicalProperties { IsConnected = connected };
        }

        public AntennaConfig GetConfig() => _config with { };
        public void SetConfig(AntennaConfig config) => _config = config with { };
        public SingulationControl GetSingulationControl() => _singulationControl with { };
        public void SetSingulationControl(SingulationControl singulationControl) => _singulationControl = singulationControl with { };
        public RFMode GetRFMode() => _rfMode with { };
        public void SetRFMode(RFMode rfMode) => _rfMode = rfMode with { };
    }

    public class AntennaPhysicalProperties
    {
        public bool IsConnected { get; set; }
    }

    public record AntennaConfig
    {
        public ushort TransmitPowerIndex { get; set; }
        public ushort TransmitFrequencyIndex { get; set; }
        public ushort ReceiveSensitivityIndex { get; set; }
    }

    public record SingulationControl
    {
        public SESSION Session { get; set; }
    }

    public record RFMode
    {
        public uint Tari { get; set; }
        public uint TableIndex { get; set; }
    }

    public enum SESSION
    {
        SESSION_S0,
        SESSION_S1,
        SESSION_S2,
        SESSION_S3
    }

    public class ReaderActions
    {
        private readonly RFIDReader _reader;

        internal ReaderActions(RFIDReader reader)
        {
            _reader = reader;
            Inventory = new InventoryActions(reader);
        }

        public InventoryActions Inventory { get; }
        public PreFilters PreFilters { get; } = new PreFilters();

        /// <summary>Takes up to maxTags queued tag reads; empty when none are queued.</summary>
        public TagData[] GetReadTags(int maxTags)
        {
            var tags = new List<TagData>();
            while (tags.Count < maxTags && _reader.Tags.TryDequeue(out var tag))
            {
                tags.Add(tag);
            }
            return tags.ToArray();
        }
    }

    public class InventoryActions
    {
        private readonly RFIDReader _reader;

        internal InventoryActions(RFIDReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Starts keeping tag lines from the peer and raises INVENTORY_START_EVENT. The arguments
        /// are ignored: tags are reported on whatever antenna the peer names.
        /// </summary>
        public void Perform(PostFilter postFilter, TriggerInfo triggerInfo, AntennaInfo antennaInfo)
        {
            _reader.SetInventory(true);
        }

        /// <summary>Stops keeping tag lines and raises INVENTORY_STOP_EVENT.</summary>
        public void Stop()
        {
            _reader.SetInventory(false);
        }
    }

    /// <summary>Pre-filters are not modelled; DeleteAll does nothing.</summary>
    public class PreFilters
    {
        public void DeleteAll()
        {
        }
    }

    public class PostFilter
    {
    }

    public class TriggerInfo
    {
    }

    public class AntennaInfo
    {
        /// <summary>
        /// The antenna ids are dropped; the SDK keeps them to limit an inventory to those antennas.
        /// </summary>
        public AntennaInfo(ushort[] antennaIds)
        {
        }
    }

    public class TagData
    {
        public string TagID { get; set; } = "";
        public ushort AntennaID { get; set; }
        public short PeakRSSI { get; set; }
        public int TagSeenCount { get; set; }
    }

    /// <summary>
    /// Read and status events, raised on the reader's background thread (inventory start and stop
    /// on the thread that calls Perform or Stop). The flags are stored only; nothing is gated.
    /// </summary>
    public class ReaderEvents
    {
        public event EventHandler<ReadEventArgs>? ReadNotify;
        public event EventHandler<StatusEventArgs>? StatusNotify;

        public bool AttachTagDataWithReadEvent { get; set; }
        public bool NotifyGPIEvent { get; set; }
        public bool NotifyAntennaEvent { get; set; }
        public bool NotifyReaderDisconnectEvent { get; set; }
        public bool NotifyBufferFullEvent { get; set; }
        public bool NotifyBufferFullWarningEvent { get; set; }
        public bool NotifyAccessStartEvent { get; set; }
        public bool NotifyAccessStopEvent { get; set; }
        public bool NotifyInventoryStartEvent { get; set; }
        public bool NotifyInventoryStopEvent { get; set; }
        public bool NotifyReaderExceptionEvent { get; set; }

        internal void RaiseRead(RFIDReader sender)
        {
            ReadNotify?.Invoke(sender, new ReadEventArgs(new ReadEventData()));
        }

        internal void RaiseStatus(RFIDReader sender, STATUS_EVENT_TYPE type)
        {
            StatusNotify?.Invoke(sender, new StatusEventArgs(new StatusEventData(type)));
        }
    }

    public class InvalidUsageException : Exception
    {
        public InvalidUsageException(string message) : base(message)
        {
        }
    }

    public class OperationFailureException : Exception
    {
        public OperationFailureException(RFIDResults result, string statusDescription) : base(statusDescription)
        {
            Result = result;
            StatusDescription = statusDescription;
        }

        public RFIDResults Result { get; }
        public string StatusDescription { get; }
    }

    /// <summary>
    /// Only the connection failure is defined here, whereas the SDK's result enum has many more
    /// codes.
    /// </summary>
    public enum RFIDResults
    {
        RFID_CONNECTION_FAILED
    }
}

namespace Symbol.RFID3.Events
{
    public class ReadEventArgs : EventArgs
    {
        internal ReadEventArgs(ReadEventData readEventData)
        {
            ReadEventData = readEventData;
        }

        public ReadEventData ReadEventData { get; }
    }

    /// <summary>Carries no tag data; tags are taken with Actions.GetReadTags.</summary>
    public class ReadEventData
    {
    }

    public class StatusEventArgs : EventArgs
    {
        internal StatusEventArgs(StatusEventData statusEventData)
        {
            StatusEventData = statusEventData;
        }

        public StatusEventData StatusEventData { get; }
    }

    public class StatusEventData
    {
        internal StatusEventData(STATUS_EVENT_TYPE statusEventType)
        {
            StatusEventType = statusEventType;
        }

        public STATUS_EVENT_TYPE StatusEventType { get; }
    }

    public enum STATUS_EVENT_TYPE
    {
        INVENTORY_START_EVENT,
        INVENTORY_STOP_EVENT,
        BUFFER_FULL_WARNING_EVENT,
        BUFFER_FULL_EVENT,
        READER_DISCONNECT_EVENT,
        GPI_EVENT,
        NXP_EAS_ALARM_EVENT,
        READER_EXCEPTION_EVENT,
        HANDHELD_TRIGGER_EVENT,
        DEBUG_INFO_EVENT,
        TEMPERATURE_ALARM_EVENT
    }
}
