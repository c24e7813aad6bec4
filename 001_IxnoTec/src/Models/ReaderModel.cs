/*
 * Wraps one networked RFID reader: connecting to it, configuring its enabled antennas, running
 * inventory and turning tag reads into TagModel events. Connect and ForceDisconnect pass a
 * JsonConnect request to one BackgroundWorker, whose DoWork opens or closes the RFIDReader. On
 * success, the completion handler subscribes to the reader's read and status notifications,
 * configures antennas, starts inventory and raises ConnectStatus. Read notifications go through
 * private events to TagReadEvent, which raises TagRead once per tag, and status notifications
 * update IsReading and IsConnected. AntennaList, ReaderName and Station are read along this path,
 * so they should be set before a connect completes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using IxnoTec.Helpers;
using Symbol.RFID3;
using Symbol.RFID3.Events;
using System;
using System.Linq;
using System.Threading;

namespace IxnoTec.Models
{
    /// <summary>
    /// Raises PropertyChanged for IsConnected and IsReading so bound views follow the reader's
    /// state.
    /// </summary>
    public class ReaderModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until a connect attempt creates it, and replaced on each later one.
        /// StartRfidReading tests for null; other methods let a null reader throw inside their try
        /// blocks, where the exception is logged.
        /// </summary>
        public RFIDReader RfidReader;
        /// <summary>
        /// Assigned from outside. Only entries with IsEnabled are configured, polled and used for
        /// inventory, and AntennaId indexes the reader's antenna configuration.
        /// </summary>
        public List<AntennaModel> AntennaList { get; set; }
        readonly BackgroundWorker readBackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Runs connect, disconnect and force-disconnect one at a time: RunWorkerAsync throws while
        /// a run is in progress, so a request made during another one is logged and dropped.
        /// </summary>
        private readonly BackgroundWorker connectBackgroundWorker;

        private delegate void UpdateRead(ReadEventData eventData);
        private delegate void UpdateStatus(StatusEventData eventData);

        /// <summary>
        /// These two events forward reader notifications to TagReadEvent and StatusEvent. They are
        /// assigned in the constructor.
        /// </summary>
        private event UpdateRead RfidReadEvent;
        private event UpdateStatus RfidStatusEvent;

        internal delegate void TagReadHandler(TagModel[] tags);
        /// <summary>
        /// Raised once per tag read, each time with a one-element array.
        /// </summary>
        internal event TagReadHandler TagRead;

        internal delegate void DisconnectStatusEvent(bool success);
        /// <summary>
        /// Raised with true after a force-disconnect completes. Nothing is raised when that request
        /// finds no connected reader or fails.
        /// </summary>
        internal event DisconnectStatusEvent DisconnectStatus;

        internal delegate void ConnectStatusEvent(string model);
        /// <summary>
        /// Raised with ReaderName after a connect succeeds and inventory has been started.
        /// </summary>
        internal event ConnectStatusEvent ConnectStatus;

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isConnected = value;
                OnPropertyChanged("IsConnected");
            }
        }

        private bool _isReading;
        public bool IsReading
        {
            get { return _isReading; }
            set
            {
                _isReading = value;
                OnPropertyChanged("IsReading");
            }
        }
        public string ReaderName { get; set; }
        public string Location { get; set; }
        public string Station { get; set; }
        public string IPAddress { get; set; }
        public int ReaderId { get; set; }

        /// <summary>
        /// Starts connecting at once on the worker, so the constructor returns before the reader is
        /// reachable; the port defaults to 5084 through Connect.
        /// </summary>
        public ReaderModel(string ip)
        {
            // These assignments have to come before any reader notification, because the notify
            // handlers invoke the events with ?. and would drop a notification while they are
            // unassigned.
            RfidReadEvent = TagReadEvent;
            RfidStatusEvent = StatusEvent;

            connectBackgroundWorker = new BackgroundWorker();
            connectBackgroundWorker.WorkerReportsProgress = true;
            connectBackgroundWorker.DoWork += ConnectBackgroundWorker_DoWork;
            connectBackgroundWorker.ProgressChanged += ConnectBackgroundWorker_ProgressChanged;
            connectBackgroundWorker.RunWorkerCompleted += ConnectBackgroundWorker_RunWorkerCompleted;

            IPAddress = ip;
            Connect(ip);
        }

        /// <summary>
        /// Refreshes IsConnected for each enabled antenna from the reader's physical properties;
        /// disabled antennas keep their last value. The try wraps the whole loop, so an exception
        /// on one antenna leaves the later antennas unchanged and is logged.
        /// </summary>
        public void CheckAntennaStatus()
        {
            try
            {
                foreach (var antenna in AntennaList.Where(x => x.IsEnabled).ToList())
                {
                    if (RfidReader.Config.Antennas[antenna.AntennaId].GetPhysicalProperties().IsConnected)
                    {
                        antenna.IsConnected = true;
                    }
                    else
                    {
                        antenna.IsConnected = false;
                    }
                }
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Applies power, fixed frequency and sensitivity indexes, session S0 and the antenna's RF
        /// mode to each enabled antenna that reports itself physically connected. Antennas that are
        /// not connected are skipped, and their IsConnected is left as it was. Because the try
        /// wraps the loop, an exception on one antenna stops configuration of the antennas after
        /// it.
        /// </summary>
        private void ConfigureAntennas()
        {
            try
            {
                foreach (var antenna in AntennaList.Where(x => x.IsEnabled).ToList())
                {
                    _ = RfidReader.Config.Antennas.AvailableAntennas;

                    var pp = RfidReader.Config.Antennas[antenna.AntennaId].GetPhysicalProperties();

                    if (pp.IsConnected)
                    {
                        antenna.IsConnected = true;

                        var currentConfig = RfidReader.Config.Antennas[antenna.AntennaId].GetConfig();
                        var singulationControl = RfidReader.Config.Antennas[antenna.AntennaId].GetSingulationControl();
                        var rfMode = RfidReader.Config.Antennas[antenna.AntennaId].GetRFMode();
                        // The last entry of the power table is treated as the maximum; with an
                        // empty table this is 0.
                        var maxPower = RfidReader.ReaderCapabilities.TransmitPowerLevelValues.LastOrDefault();
                        // Power is scaled by 100 before it is compared with the table entries.
                        // With a table ending in 3000, a Power of 27 gives 2700, and a Power of 35
                        // is capped to 3000.
                        var cappedPower = antenna.Power * 100 > maxPower ? maxPower : antenna.Power * 100;

                        // A power between or below the table's entries takes the nearest lower
                        // entry, or the first one.
                        var currentPowerIndex = Math.Max(0, Array.FindLastIndex(RfidReader.ReaderCapabilities.TransmitPowerLevelValues, x => x <= cappedPower));
                        // Example with a table of {1000, 2000, 3000}: a cappedPower of 2700 picks
                        // index 1 (2000), 3000 picks index 2, and 500 matches no entry, so -1
                        // becomes 0.
                        currentConfig.TransmitPowerIndex = (ushort)currentPowerIndex;

                        // These indexes are the same for every antenna, whatever its AntennaModel
                        // holds.
                        currentConfig.TransmitFrequencyIndex = 1;
                        currentConfig.ReceiveSensitivityIndex = 0;
                        
                        singulationControl.Session = SESSION.SESSION_S0;

                        rfMode.Tari = 0;
                        // Mode is used directly as the RF mode table index, so it has to be a
                        // valid index for this reader.
                        rfMode.TableIndex = (uint)antenna.Mode;

                        // Each of the three settings objects is read, changed and written back
                        // whole, so any field not set above keeps the value read from the reader.
                        RfidReader.Config.Antennas[antenna.AntennaId].SetConfig(currentConfig);
                        RfidReader.Config.Antennas[antenna.AntennaId].SetSingulationControl(singulationControl);
                        RfidReader.Config.Antennas[antenna.AntennaId].SetRFMode(rfMode);
                    }
                }
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Queues a force-disconnect on the worker. DisconnectStatus is raised later by the
        /// completion handler, not by this call.
        /// </summary>
        public void ForceDisconnect()
        {
            try
            {
                connectBackgroundWorker.RunWorkerAsync(new JsonConnect { Type = "Force-Disconnect" });
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Returns at once. Success is reported through ConnectStatus, and failures reach only the
        /// log.
        /// </summary>
        public void Connect(string ip, uint port = 5084)
        {
            try
            {
                connectBackgroundWorker.RunWorkerAsync(new JsonConnect { Type = "Connect", Ip = ip, Port = port });
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Reconfigures the antennas before every inventory start, then runs inventory on the ids
        /// of the enabled antennas with a default filter and trigger. Does nothing while no reader
        /// exists.
        /// </summary>
        public void StartRfidReading()
        {
            try
            {
                if (RfidReader != null)
                {
                    ConfigureAntennas();
                    RfidReader.Actions.Inventory.Perform(new PostFilter(), new TriggerInfo(), new AntennaInfo(AntennaList.Where(x => x.IsEnabled).Select(x => x.AntennaId).ToArray()));
                }
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Called on the worker thread during a force-disconnect as well as by other callers.
        /// Errors are logged and not rethrown.
        /// </summary>
        public void StopRfidReading()
        {
            try
            {
                RfidReader.Actions.Inventory.Stop();
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Attached to the reader's ReadNotify by the completion handler; it forwards the event
        /// data to TagReadEvent through RfidReadEvent.
        /// </summary>
        private void Events_ReadNotify(object sender, ReadEventArgs readEventArgs)
        {
            try
            {
                RfidReadEvent?.Invoke(readEventArgs.ReadEventData);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Pulls up to 100 tags from the reader and raises TagRead once per tag. Each TagModel is
        /// stamped with the local time, ReaderName and Station. eventData is never read, which is
        /// why StatusEvent can pass null to drain the buffer.
        /// </summary>
        private void TagReadEvent(ReadEventData eventData)
        {
            try
            {
                var readTagInfo = RfidReader.Actions.GetReadTags(100);

                if (readTagInfo != null)
                {
                    foreach (var tag in readTagInfo)
                    {
                        var readerAntenna = AntennaList.FirstOrDefault(x => x.AntennaId == tag.AntennaID);

                        var tagList = new List<TagModel>();
                        // EPC is the trimmed TagID, and COUNT comes from the reader's seen count
                        // for that tag.
                        tagList.Add(new TagModel { EPC = tag.TagID.Trim(), RSSI = tag.PeakRSSI, READER = ReaderName, ANTENNA = tag.AntennaID, COUNT = tag.TagSeenCount, SeenTime = DateTime.Now, STATION = Station });
                        TagRead?.Invoke(tagList.ToArray());
                    }
                }
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Forwards the reader's status notification to StatusEvent.
        /// </summary>
        private void Events_StatusNotify(object sender, StatusEventArgs statusEventArgs)
        {
            try
            {
                RfidStatusEvent?.Invoke(statusEventArgs.StatusEventData);
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        /// <summary>
        /// Maps reader status notifications onto model state. Inventory start and stop set
        /// IsReading, both buffer-full notifications drain tags, and a reader disconnect clears
        /// IsConnected without reconnecting. The other listed types, and any type not listed,
        /// change nothing.
        /// </summary>
        private void StatusEvent(StatusEventData eventData)
        {
            try
            {
                switch (eventData.StatusEventType)
                {
                    case STATUS_EVENT_TYPE.INVENTORY_START_EVENT:
                        IsReading = true;
                        break;

                    case STATUS_EVENT_TYPE.INVENTORY_STOP_EVENT:
                        IsReading = false;
                        break;

                    case STATUS_EVENT_TYPE.BUFFER_FULL_WARNING_EVENT:
                        {
                            // TagReadEvent ignores its argument, so null is enough to fetch and
                            // raise the buffered tags.
                            TagReadEvent(null);
                            break;
                        }
                    case STATUS_EVENT_TYPE.BUFFER_FULL_EVENT:
                        {
                            TagReadEvent(null);
                            break;
                        }
                    case STATUS_EVENT_TYPE.READER_DISCONNECT_EVENT:
                        {
                            // No DisconnectStatus is raised on this path; only IsConnected
                            // changes.
                            IsConnected = false;
                            break;
                        }

                    case STATUS_EVENT_TYPE.GPI_EVENT:
                        {
                            break;
                        }
                    case STATUS_EVENT_TYPE.NXP_EAS_ALARM_EVENT:
                        {
                            break;
                        }
                    case STATUS_EVENT_TYPE.READER_EXCEPTION_EVENT:
                        {
                            break;
                        }
                    case STATUS_EVENT_TYPE.HANDHELD_TRIGGER_EVENT:
                        {
                            break;
                        }
                    case STATUS_EVENT_TYPE.DEBUG_INFO_EVENT:
                        {
                            break;
                        }
                    case STATUS_EVENT_TYPE.TEMPERATURE_ALARM_EVENT:
                        {
                            break;
                        }
                }
            }
            catch (InvalidUsageException IUE)
            {
                LogHelper.LogError(IUE.StackTrace);
            }
            catch (OperationFailureException OFE)
            {
                LogHelper.LogError(OFE.StackTrace);
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }

        #region Background Events

        /// <summary>
        /// Runs on a pool thread and branches on the request Type. Unless a branch stores one of
        /// the three success strings in Result, the completion handler does nothing.
        /// </summary>
        private void ConnectBackgroundWorker_DoWork(object sender, DoWorkEventArgs workEventArgs)
        {
            var data = workEventArgs.Argument as JsonConnect;

            if (data.Type == "Connect")
            {
                try
                {
                    // If the ping fails, no reader is created and Result stays null, so the
                    // attempt ends with no event and no log entry.
                    if (PingHelper.Ping(data.Ip))
                    {
                        // A reader left by an earlier connect is released before it is replaced.
                        RfidReader?.Dispose();
                        RfidReader = new RFIDReader(data.Ip, data.Port, 0);
                        // This call blocks the worker thread, not the caller of Connect.
                        RfidReader.Connect();
                        workEventArgs.Result = "Connect Succeed";
                        LogHelper.LogWrite("Reader Connected");
                    }
                }
                catch (OperationFailureException OFE)
                {
                    // The completion handler ignores any other Result text, so a failed connect
                    // raises no event.
                    workEventArgs.Result = OFE.StatusDescription;
                    LogHelper.LogError(OFE.StackTrace);
                }
                catch (Exception Error)
                {
                    LogHelper.LogError(Error);
                }
            }
            if (data.Type == "Disconnect")
            {
                try
                {
                    if (RfidReader != null)
                    {
                        RfidReader.Dispose();
                        // The completion, and with it the reconnect, comes only after a 60 second
                        // pause following disposal.
                        Thread.Sleep(60000);
                        workEventArgs.Result = "Disconnect Succeed";
                        LogHelper.LogWrite("Reader Disconnected");
                    }
                }
                catch (OperationFailureException OFE)
                {
                    workEventArgs.Result = OFE.Result;
                    LogHelper.LogError(OFE.StackTrace);
                }
                catch (Exception Error)
                {
                    LogHelper.LogError(Error);
                }
            }
            if (data.Type == "Force-Disconnect")
            {
                try
                {
                    // Nothing happens unless the reader exists and reports itself connected.
                    // Otherwise Result stays null and DisconnectStatus is not raised.
                    if (RfidReader != null && RfidReader.IsConnected)
                    {
                        // The flag is cleared before stopping, so it is already false if the stop
                        // or disconnect throws. This raises PropertyChanged on the worker thread.
                        IsConnected = false;
                        StopRfidReading();
                        RfidReader.Disconnect();
                        workEventArgs.Result = "Force-Disconnect Succeed";
                        LogHelper.LogWrite("Reader Force-Disconnected");
                    }
                }
                catch (OperationFailureException OFE)
                {
                    workEventArgs.Result = OFE.Result;
                    LogHelper.LogError(OFE.StackTrace);
                }
                catch (Exception Error)
                {
                    LogHelper.LogError(Error);
                }
            }
        }

        /// <summary>
        /// Request passed to the worker: Type selects the branch, and Ip and Port are read only for
        /// a connect.
        /// </summary>
        private class JsonConnect
        {
            public string Type { get; set; }
            public string Ip { get; set; }
            public uint Port { get; set; }
        }

        private void ConnectBackgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs progressEventArgs)
        {

        }

        /// <summary>
        /// Runs after DoWork returns, on the synchronization context that started the worker when
        /// there is one. It acts only on the three exact success strings.
        /// </summary>
        private void ConnectBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs connectEventArgs)
        {
            try
            {
                if (connectEventArgs.Result != null)
                {
                    if (connectEventArgs.Result.ToString().Equals("Connect Succeed"))
                    {
                        // Subscriptions go onto the RFIDReader created by this connect.
                        // Pre-filters are cleared first, so no filter already on the reader
                        // narrows the inventory.
                        RfidReader.Actions.PreFilters.DeleteAll();
                        RfidReader.Events.ReadNotify += Events_ReadNotify;
                        // Tag data is not attached to read notifications, which is why
                        // TagReadEvent fetches tags itself with GetReadTags.
                        RfidReader.Events.AttachTagDataWithReadEvent = false;
                        RfidReader.Events.StatusNotify += Events_StatusNotify;
                        RfidReader.Events.NotifyGPIEvent = true;
                        RfidReader.Events.NotifyAntennaEvent = true;
                        RfidReader.Events.NotifyReaderDisconnectEvent = true;
                        RfidReader.Events.NotifyBufferFullEvent = true;
                        RfidReader.Events.NotifyBufferFullWarningEvent = true;
                        RfidReader.Events.NotifyAccessStartEvent = true;
                        RfidReader.Events.NotifyAccessStopEvent = true;
                        RfidReader.Events.NotifyInventoryStartEvent = true;
                        RfidReader.Events.NotifyInventoryStopEvent = true;
                        RfidReader.Events.NotifyReaderExceptionEvent = true;
                        // Inventory starts before IsConnected and ConnectStatus are set, so
                        // listeners first see a connected reader that is already reading.
                        StartRfidReading();
                        IsConnected = true;
                        ConnectStatus?.Invoke(ReaderName);
                    }
                    else if (connectEventArgs.Result.ToString().Equals("Disconnect Succeed"))
                    {
                        // The worker is no longer busy when this handler runs, so restarting it
                        // with the reader's host name and port is accepted.
                        Connect(RfidReader.HostName, RfidReader.Port);
                    }
                    else if (connectEventArgs.Result.ToString().Equals("Force-Disconnect Succeed"))
                    {
                        DisconnectStatus?.Invoke(true);
                    }
                }
            }
            catch (Exception Error)
            {
                LogHelper.LogError(Error);
            }
        }
        #endregion

        #region NotifyChange
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged synchronously on the calling thread; for the force-disconnect
        /// path that is the worker thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
