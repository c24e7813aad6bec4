/*
 * Drives the screen for one issuance order at a docking gate. It loads the order's expected
 * serials from SyncService, collects RFID reads that arrive over MQTT during a timed scan, and
 * keeps only the reads that pass the prefix, antenna and hold-time checks. When the scan stops,
 * StopScanning runs a fixed pipeline: GetPalletDetails, ProcessValidTag, AddToFinalValidList,
 * ProcessInvalidSerials, then ClearTempLists. These steps split the results into items that belong
 * to the order and items that do not, and the server labels the ones that do not. The Temp*
 * collections carry data from one step to the next and are guarded by tagListLock, and
 * _isReloading makes tag handling return early while ClearAll rebuilds the order. Submit
 * depalletizes the scanned items, then updates the delivery order, then posts every order that now
 * counts as fulfilled.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using IxnoTec.Windows;
using JsonDataClass;
using JsonDataClass.HHT;
using JsonDataClass.V2;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;

namespace IxnoTec.ViewModels
{
    public class IssuanceOrderDetailViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared MQTT client. ScannedSerialReceived is attached to its MessageReceived only
        /// between StartScanning and StopScanning, so reads outside a scan never reach this view
        /// model.
        /// </summary>
        private readonly MqttServices mqttServices;
        private SettingsManager<UserSettings> _userSettingsManager;
        /// <summary>
        /// Loaded once in the constructor. Its Token, WarehouseId, StoreCode and Username are the
        /// values sent with every SyncService call and used by the admin check.
        /// </summary>
        private UserSettings _userSettings;
        /// <summary>
        /// The order's expected serials as last returned by GetMultiDeliveryOrderSerials.
        /// ProcessValidTag matches against this list, and UpdateOrderSummary uses its count as the
        /// order total.
        /// </summary>
        private List<JsonSerial> issuanceItems;
        private List<AttachedItem> attachedSerials;
        private List<JsonItemSerial> palletItems;
        private ObservableCollection<JsonSerial> observableIssuanceItems;
        /// <summary>
        /// Built by Submit from ScannedItems. It holds DeliveryOrderSerialId and OrderId, which is
        /// what the delivery order update needs.
        /// </summary>
        private List<JsonItemSerial> submitItemSerials;
        /// <summary>
        /// Built by Submit from ScannedItems. It holds SerialNo and EpcNo for the depalletize
        /// request.
        /// </summary>
        private List<JsonItemSerial> depalletizeItemSerials;
        /// <summary>
        /// Accumulated matched items across every scan since the last ClearAll. Entries are unique
        /// by EpcNo and are kept in step with observableScannedItems.
        /// </summary>
        private List<JsonSerial> scannedItems;
        /// <summary>
        /// Pallet serials found during scans. Submit sends nothing unless this list is non-empty.
        /// </summary>
        private List<string> scannedPallets;
        private HashSet<string> processedPallets;
        private HashSet<string> processedEpcNumbers;
        private ObservableCollection<JsonPalletItems> observableScannedPallets;
        private ObservableCollection<JsonSerial> observableScannedItems;
        private ObservableCollection<JsonSerial> observableInvalidScannedItems;
        /// <summary>
        /// Guards the Temp* collections, tagFirstSeenTime and the scanned lists. They are touched
        /// from MQTT worker tasks, timer threads and the UI thread. Monitor locks are re-entrant,
        /// so helpers that lock again while a caller already holds it do not block.
        /// </summary>
        private object tagListLock = new object();
        private List<JsonSerial> invalidScannedItems;
        private JsonOrder issuanceOrder;
        private string selectedOrderNo;
        private int validSerialCount;
        private int invalidSerialCount;
        private int dockingGate;
        private int pendingCount;
        /// <summary>
        /// An entry is created the first time a tag passes the RSSI and read-count checks, and it
        /// is dropped by ResetTagFirstSeenTimes.
        /// </summary>
        private Dictionary<string, DateTime> tagFirstSeenTime;  // Track first seen time of each tag
        private DateTime lastTagResetTime;
        private bool mqttIsConnected;
        private InternetMonitorService internetMonitorService;

        /// <summary>
        /// Created in InitializeTimers but only started by StartScanning and stopped by
        /// StopScanning, so it ticks only around scans.
        /// </summary>
        private System.Timers.Timer tagResetTimer;  // Timer for tag reset
        private System.Timers.Timer dateTimeTimer;      // Timer for datetime updates
        /// <summary>
        /// 60000 ms × 3 = 180000 ms between tag resets.
        /// </summary>
        private const int TAG_AUTO_RESET_INTERVAL = 60000 * 3; // 3 minutes 

        private bool _isServerConnected;

        private bool isScanning;
        /// <summary>
        /// The prefixes joined with "|". When it is empty, ProcessScannedTags skips the prefix
        /// check and every tag ID passes.
        /// </summary>
        private string tagPrefix = "";
        /// <summary>
        /// Seconds shown to the scanning LoadingWindow, read from ScanDurationWindow. It falls back
        /// to 5 if reading fails.
        /// </summary>
        private int _scanDuration;
        private List<string> _tagPrefixes = new List<string>();
        private ObservableCollection<OrderSummary> orderSummaryList;
        private bool isAdmin;
        private bool noItems;
        /// <summary>
        /// Compared with _lastWindowClosedTime by IsInSubmitCooldown.
        /// </summary>
        private const int SUBMIT_COOLDOWN_MS = 1000; // 1 second cooldown
        private string _currentDate;
        private string _currentTime;
        /// <summary>
        /// Tag IDs accepted during the current scan. It is a HashSet, so repeated reads of one tag
        /// count once.
        /// </summary>
        private HashSet<string> tempScannedSerials = new HashSet<string>();
        /// <summary>
        /// Order items matched in the current scan. AddToFinalValidList moves them into
        /// ScannedItems.
        /// </summary>
        private List<JsonSerial> tempValidList = new List<JsonSerial>();
        /// <summary>
        /// EPCs or attached values that could not be tied to the order. ProcessInvalidSerials sends
        /// them to the server for labelling.
        /// </summary>
        private List<string> tempInvalidList = new List<string>();
        /// <summary>
        /// Values from the attached items of each scanned pallet, filled by GetPalletDetails.
        /// </summary>
        private HashSet<string> tempQueriedItems = new HashSet<string>();

        /// <summary>
        /// True for the whole of ClearAll. While it is set, ScannedSerialReceived,
        /// ProcessScannedTags and ProcessValidTag return without touching any list.
        /// </summary>
        private bool _isReloading = false;

        /// <summary>
        /// Messages whose Timestamp is at or before this instant are dropped. For example, with a
        /// scan started at 10:00:00.000, a message stamped 09:59:59.900 is ignored. The value
        /// returns to MinValue when a scan stops.
        /// </summary>
        private DateTime _startScanTime = DateTime.MinValue;

        /// <summary>
        /// MinValue makes the first IsInSubmitCooldown check false, because the gap from MinValue
        /// is far above one second.
        /// </summary>
        private DateTime _lastWindowClosedTime = DateTime.MinValue;

        /// <summary>
        /// The order must be non-null, because its OrderNo is read at once. The collections are
        /// created first because the event handlers and loaders below write into them.
        /// </summary>
        public IssuanceOrderDetailViewModel(int dockingGate, JsonOrder order)
        {
            mqttServices = MqttServices.Instance;
            _userSettingsManager = new("UserSettings.json");
            _userSettings = _userSettingsManager.LoadSettings();

            SubmitItemSerials = new List<JsonItemSerial>();
            DepalletizeItemSerials = new List<JsonItemSerial>();
            ScannedItems = new List<JsonSerial>();
            ObservableScannedItems = new ObservableCollection<JsonSerial>();
            ObservableInvalidScannedItems = new ObservableCollection<JsonSerial>();
            InvalidScannedItems = new List<JsonSerial>();
            IssuanceItems = new List<JsonSerial>();
            PalletItems = new List<JsonItemSerial>();
            AttachedSerials = new List<AttachedItem>();
            ScannedPallets = new List<string>();
            processedPallets = new HashSet<string>();
            processedEpcNumbers = new HashSet<string>();
            ObservableScannedPallets = new ObservableCollection<JsonPalletItems>();
            ObservableIssuanceItems = new ObservableCollection<JsonSerial>();
            tagFirstSeenTime = new Dictionary<string, DateTime>();
            lastTagResetTime = DateTime.Now;
            internetMonitorService = InternetMonitorService.Instance;
            // The handler is subscribed before the current state is copied, so a change that
            // happens between the two steps still reaches this instance.
            internetMonitorService.ConnectionStateChanged += OnInternetConnectionStateChanged;
            IsServerConnected = internetMonitorService.IsConnected;
            InitializeTimers();

            MqttIsConnected = mqttServices.IsConnected;
            mqttServices.ConnectionStateChanged += OnMqttConnectionStateChanged;

            IsScanning = false;
            DockingGate = dockingGate;
            // IssuanceOrder must be set before LoadIssuanceItems, which builds its query from
            // IssuanceOrder.OrderId.
            IssuanceOrder = order;
            SelectedOrderNo = order.OrderNo;

            CheckAdmin();
            InitializeReaderFilters(dockingGate);
            LoadPrefixes();
            LoadScanDuration();
            // Shows the modal "Fetching Order" window while the order's serials are requested.
            LoadIssuanceItems();
        }

        /// <summary>
        /// Tears the instance down. Exceptions are shown through ViewHelper and are not rethrown.
        /// </summary>
        public async Task CleanupResources()
        {
            try
            {
                // Stop any ongoing scanning
                if (IsScanning)
                {
                    // Stopping first lets the stop pipeline finish with the Temp* collections
                    // before they are cleared below.
                    await StopScanning();
                }

                // Unsubscribe from events
                if (mqttServices != null)
                {
                    // MqttServices and InternetMonitorService are singletons. Detaching the
                    // handlers stops them from calling back into this view model after cleanup.
                    mqttServices.ConnectionStateChanged -= OnMqttConnectionStateChanged;
                }

                // Stop and dispose timers
                if (internetMonitorService != null)
                {
                    internetMonitorService.ConnectionStateChanged -= OnInternetConnectionStateChanged;
                }
                // The timers are stopped and detached here but not disposed.
                if (tagResetTimer != null)
                {
                    tagResetTimer.Stop();
                    tagResetTimer.Elapsed -= TagResetTimer_Elapsed;
                }
                if (dateTimeTimer != null)
                {
                    dateTimeTimer.Stop();
                    dateTimeTimer.Elapsed -= DateTimeTimer_Elapsed;
                }

                // Clear collections on UI thread
                await RunOnUiThread(() =>
                {
                    ScannedItems?.Clear();
                    ObservableScannedItems?.Clear();
                    InvalidScannedItems?.Clear();
                    ObservableInvalidScannedItems?.Clear();
                    IssuanceItems?.Clear();
                    ObservableIssuanceItems?.Clear();
                    ScannedPallets?.Clear();
                    ObservableScannedPallets?.Clear();
                    PalletItems?.Clear();
                    SubmitItemSerials?.Clear();
                    DepalletizeItemSerials?.Clear();
                    AttachedSerials?.Clear();
                    tagFirstSeenTime?.Clear();

                    // Clear temporary lists
                    ClearTempLists();
                });

                // Force garbage collection
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Returns a Task so callers can await completion on the dispatcher. Off the UI thread, the
        /// action is queued with InvokeAsync and the Task finishes when the action has run. With no
        /// Application or dispatcher, the null-conditional check yields null rather than false, so
        /// the action runs inline on the calling thread.
        /// </summary>
        private Task RunOnUiThread(Action action)
        {
            if (Application.Current?.Dispatcher?.CheckAccess() == false)
            {
                return Application.Current.Dispatcher.InvokeAsync(action).Task;
            }
            else
            {
                action();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The timers are built on a pool thread, so the fields may still be null just after the
        /// constructor returns, and every user checks them for null. System.Timers.Timer raises
        /// Elapsed on pool threads, so the handlers reach bound properties only through
        /// RunOnUiThread and OnPropertyChanged.
        /// </summary>
        private void InitializeTimers()
        {
            Task.Run(() =>
            {
                // Initialize Tag Reset Timer
                tagResetTimer = new System.Timers.Timer(TAG_AUTO_RESET_INTERVAL);
                tagResetTimer.Elapsed += TagResetTimer_Elapsed;
                tagResetTimer.AutoReset = true;

                // Initialize DateTime Timer
                dateTimeTimer = new System.Timers.Timer(1000);
                dateTimeTimer.Elapsed += DateTimeTimer_Elapsed;
                dateTimeTimer.AutoReset = true;
                // Only the clock timer starts here; tag resets begin with a scan.
                dateTimeTimer.Start();

                // Initial datetime update
                UpdateCurrentDateTime();
            });
        }

        /// <summary>
        /// The connection event can be raised on any thread, so the bound property is set through
        /// the dispatcher.
        /// </summary>
        private void OnMqttConnectionStateChanged(object sender, bool isConnected)
        {
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                MqttIsConnected = isConnected;
            });
        }

        /// <summary>
        /// Removing a handler that is not attached does nothing. The remove-then-add pair therefore
        /// leaves exactly one subscription whether or not one existed.
        /// </summary>
        public void RefreshMqttState()
        {
            mqttServices.ConnectionStateChanged -= OnMqttConnectionStateChanged;
            mqttServices.ConnectionStateChanged += OnMqttConnectionStateChanged;
            // Set current state immediately
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                MqttIsConnected = mqttServices.IsConnected;
            });
        }

        /// <summary>
        /// On loss of the connection, any running scan is stopped and processed. ClearAll then
        /// empties everything and reloads the order, and a modal message asks the user to start
        /// again. A reconnect only updates IsServerConnected.
        /// </summary>
        private void OnInternetConnectionStateChanged(object sender, bool isConnected)
        {
            Application.Current.Dispatcher.InvokeAsync(async () =>
            {
                IsServerConnected = isConnected;

                if (!isConnected)
                {
                    if (IsScanning)
                    {
                        await StopScanning();
                    }

                    await ClearAll();

                    // Inform user to redo operation
                    MessageWindow messageWindow = new MessageWindow("Internet connection lost. Please redo your operation.");
                    messageWindow.ShowDialog();
                }

            });

        }

        /// <summary>
        /// Re-subscribes exactly once and copies the monitor's present state, as RefreshMqttState
        /// does for MQTT.
        /// </summary>
        public void RefreshInternetState()
        {
            internetMonitorService.ConnectionStateChanged -= OnInternetConnectionStateChanged;
            internetMonitorService.ConnectionStateChanged += OnInternetConnectionStateChanged;

            // Set current state immediately
            Application.Current.Dispatcher.BeginInvoke(() =>
            {
                IsServerConnected = internetMonitorService.IsConnected;
            });
        }

        /// <summary>
        /// Runs a whole scan. A fresh set of temp collections is installed, the reader is started,
        /// and the reads are gathered while the modal scanning window is open. StopScanning runs
        /// once the window closes. If MQTT is down, a message is shown and nothing else happens.
        /// </summary>
        public async Task StartScanning()
        {
            try
            {
                LoadingWindow loadingWindow = new LoadingWindow("Scanning", "Scanning tags...", ScanDuration);

                // Check if MQTT is connected
                if (!mqttIsConnected)
                {
                    MessageWindow messageWindow = new MessageWindow("MQTT is not connected. Please reconnect before scanning.");
                    messageWindow.ShowDialog();
                    return;
                }

                // Initialize temporary collections
                TempScannedSerials = new HashSet<string>();
                TempValidList = new List<JsonSerial>();
                TempInvalidList = new List<string>();
                TempQueriedItems = new HashSet<string>();
                // The scan start is recorded before the start command goes out.
                // ScannedSerialReceived then drops any message stamped at or before this moment.
                _startScanTime = DateTime.Now;
                // Send start command to MQTT
                await mqttServices.SendReaderStartCommand();
                mqttServices.MessageReceived += ScannedSerialReceived;

                await RunOnUiThread(() =>
                {
                    IsScanning = true;
                });
                // Start the tag reset timer if not already running
                if (tagResetTimer != null && !tagResetTimer.Enabled)
                {
                    tagResetTimer.Start();
                }

                // ShowDialog blocks here until the scanning window closes, and the scan lasts as
                // long as that window stays open.
                loadingWindow.ShowDialog();

                await StopScanning();

            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs the processing on a pool thread while the modal "Processing" window is shown on the
        /// UI thread. The task closes the window when it finishes, which lets ShowDialog return,
        /// and the following await then surfaces any exception to the outer catch.
        /// </summary>
        public async Task StopScanning()
        {
            LoadingWindow loadingWindow = null;
            try
            {
                loadingWindow = new LoadingWindow("Processing", "Retrieving serials...", 0);

                // Start the processing task
                var processingTask = Task.Run(async () =>
                {
                    try
                    {
                        // Stop the MQTT scanning
                        mqttServices.MessageReceived -= ScannedSerialReceived;
                        await RunOnUiThread(() => IsScanning = false);
                        _startScanTime = DateTime.MinValue;
                        // Small delay before processing
                        await Task.Delay(200);

                        // Stopping the reset timer here means tag first-seen times are only reset
                        // while a scan runs.
                        if (tagResetTimer != null && tagResetTimer.Enabled)
                        {
                            tagResetTimer.Stop();
                        }

                        // The hold-time clock starts over for every tag on the next scan.
                        ResetTagFirstSeenTimes();
                        // The order matters. GetPalletDetails fills TempQueriedItems and part of
                        // TempInvalidList. ProcessValidTag needs TempQueriedItems,
                        // AddToFinalValidList needs the finished TempValidList, and
                        // ProcessInvalidSerials needs the complete TempInvalidList.
                        await GetPalletDetails(TempScannedSerials);

                        await ProcessValidTag(TempQueriedItems);
                        await AddToFinalValidList();
                        // ProcessInvalidSerials shows its own errors and does not rethrow, so the
                        // temp lists are still cleared when its server checks fail.
                        await ProcessInvalidSerials();

                        // Clear temporary lists after processing is complete
                        ClearTempLists();

                        // Close the loading window on the UI thread
                        Application.Current.Dispatcher.BeginInvoke(async () =>
                        {
                            await loadingWindow.CloseAsync();
                        });
                    }
                    catch (Exception)
                    {
                        // Handle exception from the processing task, also on the UI thread
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            // Closing the window on failure releases the blocked ShowDialog before
                            // the exception reaches the outer catch.
                            loadingWindow?.ForceClose();
                        });
                        throw; // Re-throw to ensure the outer catch block handles it
                    }
                });

                loadingWindow.ShowDialog();
                // Wait for the processing task to complete
                await processingTask;
            }
            catch (Exception ex)
            {
                loadingWindow?.ForceClose();
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Looks up each accepted tag as a pallet, one request at a time. A pallet response that
        /// succeeds with AttachedItems contributes every attached SerialNo to TempQueriedItems and
        /// records the pallet serial. Any other EPC goes to TempInvalidList. For example, scanned
        /// {A, B} where A returns serials S1 and S2 on pallet P1 and B fails gives TempQueriedItems
        /// {S1, S2}, ScannedPallets [P1] and TempInvalidList [B]. A successful response with an
        /// empty AttachedItems list still records its pallet.
        /// </summary>
        public async Task GetPalletDetails(HashSet<string> tempScannedSerials)
        {
            try
            {
                // A new set replaces whatever earlier stages left, so only this call's pallets
                // feed ProcessValidTag.
                TempQueriedItems = new HashSet<string>();

                foreach (var epcNo in tempScannedSerials)
                {
                    var response = await SyncService.GetPalletDetails(_userSettings.Token, epcNo);

                    if (response.Success && response.PalletItems.AttachedItems != null)
                    {
                        // Add items to TempQueriedItems
                        foreach (var item in response.PalletItems.AttachedItems)
                        {
                            TempQueriedItems.Add(item.SerialNo);
                        }

                        // Update ScannedPallets on UI thread
                        await RunOnUiThread(() =>
                        {
                            lock (tagListLock)
                            {
                                // The same pallet seen in several scans is listed once.
                                if (!ScannedPallets.Contains(response.PalletItems.PalletSerial))
                                {
                                    ScannedPallets.Add(response.PalletItems.PalletSerial);
                                }
                            }
                        });
                    }
                    else if (!TempInvalidList.Contains(epcNo))
                    {
                        TempInvalidList.Add(epcNo);
                    }
                }
            }
            catch (Exception)
            {
                // StopScanning shows the error and stops there, so no scanned EPC is processed
                // with only part of the pallets looked up.
                throw;
            }
        }

        /// <summary>
        /// Each MQTT message is handed to a pool task, so the MQTT callback returns at once. A
        /// message is processed only when the view model is not reloading, the message is newer
        /// than the scan start, the gate is 2 and the topic is "DockingGate(M)". All other messages
        /// are dropped. Errors inside the task are shown on the UI thread.
        /// </summary>
        private void ScannedSerialReceived(object sender, MqttServices.MqttMessageReceivedEventArgs e)
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        if (_isReloading) return;

                         if (e.Timestamp <= _startScanTime)
                         {
                             return;
                         }

                        if (DockingGate == 2 && e.Topic == "DockingGate(M)")
                        {
                            lock (tagListLock)
                            {
                                // Case-insensitive matching lets payload keys such as "data" or
                                // "idHex" bind to TagData and TagDataDetail.
                                JsonSerializerOptions options = new JsonSerializerOptions
                                {
                                    PropertyNameCaseInsensitive = true
                                };

                                TagData[] tags;
                                // The reader may send either a JSON array of tags or a single tag
                                // object, and both are turned into an array. A null single tag
                                // becomes an empty array, which returns below.
                                if (e.Payload.StartsWith("["))
                                {
                                    tags = JsonSerializer.Deserialize<TagData[]>(e.Payload, options);
                                }
                                else
                                {
                                    var singleTag = JsonSerializer.Deserialize<TagData>(e.Payload, options);
                                    tags = singleTag != null ? new[] { singleTag } : Array.Empty<TagData>();
                                }

                                tags = tags.ToArray(); // Create a copy to safely iterate
                                if (tags.Length == 0) return;

                                 // ProcessScannedTags contains no await, so it runs to completion
                                 // on this thread inside this lock, and its own lock on
                                 // tagListLock re-enters the one already held.
                                 ProcessScannedTags(tags, e.Topic).ConfigureAwait(false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        await RunOnUiThread(() =>
                        {
                            ViewHelper.ShowError(ex);
                        });
                    }
                });
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Accepts a tag only if it passes every check. Its ID must start with a configured prefix,
        /// unless no prefix is set. It must have been read by an enabled antenna of a reader at the
        /// station named by the topic. Its PeakRssi and Reads must be at least that antenna's Rssi
        /// and TagCount, and it must have been seen for the antenna's HoldSec. The IDs are
        /// upper-cased before they are stored and compared.
        /// </summary>
        private async Task ProcessScannedTags(TagData[] tags, string topic)
        {
            lock (tagListLock)
            {
                if (_isReloading) return;

                foreach (var tag in tags)
                {
                    // TagPrefix is derived from TagPrefixes in the TagPrefixes setter, so an empty
                    // TagPrefix means there are no prefixes. The prefix test ignores case.
                    if (string.IsNullOrEmpty(TagPrefix) || TagPrefixes.Any(prefix => tag.Data.IdHex.ToUpper().StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                    {
                        var assignedReaders = IxnoTec.Windows.ReaderFilterWindow.StationList
                            .Where(s => s.StationName == topic)
                            .SelectMany(s => s.ReaderList)
                            .ToList();

                        // An empty reader list, for example when StationList has no station for
                        // this topic, means no tag is ever accepted.
                        if (assignedReaders.Any())
                        {
                            foreach (var reader in assignedReaders)
                            {
                                var antenna = reader.AntennaList.FirstOrDefault(a => a.AntennaId == tag.Data.Antenna);
                                if (antenna != null && antenna.IsEnabled)
                                {
                                    // The checks short-circuit, so HasReachedHoldTime, and with it
                                    // the first-seen record, only runs once RSSI and read count
                                    // already qualify. For example, with Rssi -60, TagCount 3 and
                                    // HoldSec 2, a read with PeakRssi -55 and Reads 4 is refused
                                    // at first sight and accepted by a read two or more seconds
                                    // later.
                                    if (tag?.Data?.IdHex.ToUpper() != null &&
                                        tag.Data.PeakRssi >= antenna.Rssi &&
                                        tag.Data.Reads >= antenna.TagCount &&
                                        HasReachedHoldTime(tag.Data.IdHex.ToUpper(), antenna.HoldSec))
                                    {
                                        TempScannedSerials.Add(tag.Data.IdHex.ToUpper());
                                    }
                                    // The first reader with an enabled antenna of this ID decides
                                    // whether the tag is accepted. A missing or disabled antenna
                                    // moves on to the next reader.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the pallet contents. A value equal to an order item's EpcNo is copied once into
        /// TempValidList as a new JsonSerial, and any other value joins TempInvalidList.
        /// TempInvalidList can therefore hold both scanned EPCs without a pallet and attached
        /// values that are not in the order.
        /// </summary>
        private async Task ProcessValidTag(HashSet<string> tempQueriedItems)
        {
            lock (tagListLock)
            {
                if (_isReloading) return;

                foreach (var tag in tempQueriedItems)
                {
                    var serialItem = IssuanceItems.FirstOrDefault(item => item.EpcNo == tag);
                    if (serialItem != null)
                    {

                        if (!TempValidList.Any(item => item.EpcNo == tag))
                        {
                            var tempScannedItem = new JsonSerial
                            {
                                EpcNo = serialItem.EpcNo,
                                SerialNo = serialItem.SerialNo,
                                OrderNo = serialItem.OrderNo,
                                OrderId = serialItem.OrderId,
                                ItemMasterCode = serialItem.ItemMasterCode,
                                Brand = serialItem.Brand,
                                Status = serialItem.Status,
                                DeliveryOrderSerialId = serialItem.DeliveryOrderSerialId
                            };
                            TempValidList.Add(tempScannedItem);
                        }
                    }
                    else if (!TempInvalidList.Contains(tag))
                    {
                        TempInvalidList.Add(tag);
                    }
                }
            }

        }
        /// <summary>
        /// Merges this scan's matches into the running totals on the UI thread, where the bound
        /// ObservableScannedItems lives. The EpcNo check against both lists keeps repeat scans from
        /// duplicating items. ValidSerialCount counts all scans: a first scan with 3 matches and a
        /// second with 4, 2 of them repeats, gives 5.
        /// </summary>
        private async Task AddToFinalValidList()
        {
            await RunOnUiThread(() =>
            {
                lock (tagListLock)
                {
                    foreach (var serial in TempValidList)
                    {
                        if (!ScannedItems.Any(item => item.EpcNo == serial.EpcNo) &&
                            !ObservableScannedItems.Any(item => item.EpcNo == serial.EpcNo))
                        {
                            ScannedItems.Add(serial);
                            ObservableScannedItems.Add(serial);
                        }
                    }
                    ValidSerialCount = ScannedItems.Count;
                    UpdateOrderSummary();
                }
            });
        }
        /// <summary>
        /// Labels the unmatched values in two server passes. The first pass asks whether they
        /// belong to another delivery order and lists those with the order's reference. The rest go
        /// to CheckSerialByEpcList, and only "Issued" and "Not Registered" results are listed. If
        /// that second call fails or returns nothing, every remaining value is listed as "Not
        /// Registered" with SerialNo set to the EPC. An empty TempInvalidList does nothing and
        /// leaves InvalidSerialCount untouched.
        /// </summary>
        private async Task ProcessInvalidSerials()
        {
            try
            {
                if (TempInvalidList.Any())
                {
                    var invalidSerials = TempInvalidList.Select(epc => new JsonSerial { EpcNo = epc }).ToList();
                    var checkReq = new JsonDataClass.V2.JsonSerialResponse
                    {
                        InvalidSerialNos = invalidSerials
                    };
                    // Check delivery order
                    var respDo = await SyncService.CheckItemDeliveryOrder(_userSettings.Token, IssuanceOrder.OrderId, checkReq);
                    if (respDo.Success && respDo.InvalidEpcs != null && respDo.InvalidEpcs.Any())
                    {

                        // Add delivery order invalids to UI
                        await RunOnUiThread(() =>
                        {
                            foreach (var item in respDo.InvalidEpcs)
                            {
                                var invalidItem = new JsonSerial
                                {
                                    EpcNo = item.EncodedEpc,
                                    SerialNo = item.Serial,
                                    Status = "In Delivery Order: " + item.DeliveryRefNo //just in case, default shldnt show status
                                };

                                if (!InvalidScannedItems.Any(i => i.EpcNo == invalidItem.EpcNo) &&
                                       !ObservableInvalidScannedItems.Any(i => i.EpcNo == invalidItem.EpcNo))
                                {
                                    InvalidScannedItems.Add(invalidItem);
                                    ObservableInvalidScannedItems.Add(invalidItem);
                                }

                            }
                        });
                    }

                    // When the first pass returns no InvalidEpcs, every unmatched value moves on
                    // to the second check. For example, [E1, E2, E3] with E1 flagged sends [E2,
                    // E3]. If E2 comes back "Issued" and E3 with some other status, only E2 is
                    // listed.
                    var remainingItems = TempInvalidList.Where(x => respDo.InvalidEpcs == null || !respDo.InvalidEpcs.Any(i => i.EncodedEpc == x)).ToList();
                    if (remainingItems.Any())
                    {
                        var request = new JsonDataClass.HHT.JsonSerialRequest()
                        {
                            WarehouseId = _userSettings.WarehouseId,
                            EpcList = remainingItems
                        };
                        var resp = await SyncService.CheckSerialByEpcList(_userSettings.Token, request);

                        if (resp.Success && resp.Serials != null && resp.Serials.Any())
                        {
                            // Add items to UI
                            await RunOnUiThread(() =>
                            {
                                // Process only "Issued" and "Not Registered"
                                foreach (var item in resp.Serials)
                                {
                                    if (item.Status == "Issued" || item.Status == "Not Registered")
                                    {
                                        var invalidItem = new JsonSerial
                                        {
                                            EpcNo = item.EPC,
                                            SerialNo = item.Serial,
                                            Status = item.Status
                                        };

                                        if (!InvalidScannedItems.Any(i => i.EpcNo == invalidItem.EpcNo) &&
                                            !ObservableInvalidScannedItems.Any(i => i.EpcNo == invalidItem.EpcNo))
                                        {
                                            InvalidScannedItems.Add(invalidItem);
                                            ObservableInvalidScannedItems.Add(invalidItem);
                                        }
                                    }
                                }
                            });
                        }
                        else
                        {
                            // Put EPC into invalid if failed to retrieve "Issued" or "Not Registered"
                            await RunOnUiThread(() =>
                            {
                                foreach (var epcNo in remainingItems)
                                {
                                    if (!InvalidScannedItems.Any(i => i.EpcNo == epcNo) &&
                                        !ObservableInvalidScannedItems.Any(i => i.EpcNo == epcNo))
                                    {
                                        var invalidItem = new JsonSerial { EpcNo = epcNo, SerialNo = epcNo, Status = "Not Registered" };
                                        InvalidScannedItems.Add(invalidItem);
                                        ObservableInvalidScannedItems.Add(invalidItem);
                                    }
                                }
                            });
                        }
                    }
                    // The count comes from the whole list, so it includes entries from earlier
                    // scans until ClearInvalid empties them.
                    await RunOnUiThread(() =>
                    {
                        InvalidSerialCount = InvalidScannedItems.Count;
                    });
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Public entry point that reruns the invalid check on whatever TempInvalidList currently
        /// holds.
        /// </summary>
        public async Task ProcessInvalidTag()
        {
            await ProcessInvalidSerials();
        }

        /// <summary>
        /// Empties the existing collections rather than replacing them, under the lock so a handler
        /// cannot add to a set that is halfway cleared.
        /// </summary>
        private void ClearTempLists()
        {
            lock (tagListLock)
            {
                TempValidList?.Clear();
                TempInvalidList?.Clear();
                TempQueriedItems?.Clear();
                TempScannedSerials?.Clear();
            }
        }

        /// <summary>
        /// Builds the single summary row for this order: TotalQuantity is the count of expected
        /// serials and ReceivedQuantity the count of scanned matches, so 4 scanned of 10 shows
        /// 4/10. Submit treats Received ≥ Total as fulfilled. The counts are taken under the lock
        /// and then assigned as a new collection on the UI thread.
        /// </summary>
        private void UpdateOrderSummary()
        {
            var orderSummaries = new List<OrderSummary>();
            lock (tagListLock)
            {

                orderSummaries.Add(new OrderSummary
                {
                    OrderNo = IssuanceOrder.OrderNo,
                    TotalQuantity = IssuanceItems.Count,
                    ReceivedQuantity = ScannedItems.Count
                });
            }

            RunOnUiThread(() =>
            {
                OrderSummaryList = new ObservableCollection<OrderSummary>(orderSummaries);
            }).ConfigureAwait(false);

        }

        /// <summary>
        /// The first call for a tag records the current time, so that call passes only when
        /// holdSeconds is 0 or less. Later calls pass once the tag has been known for holdSeconds.
        /// The caller must hold tagListLock, as ProcessScannedTags does, because the dictionary is
        /// not locked here.
        /// </summary>
        private bool HasReachedHoldTime(string tagId, int holdSeconds)
        {
            if (!tagFirstSeenTime.ContainsKey(tagId))
            {
                tagFirstSeenTime[tagId] = DateTime.Now;
            }

            var elapsedTime = DateTime.Now - tagFirstSeenTime[tagId];
            return elapsedTime.TotalSeconds >= holdSeconds;
        }

        /// <summary>
        /// Clears every first-seen time. After this, each tag must wait its full hold time again
        /// before it is accepted. It is called at stop, on ClearInvalid and every 3 minutes while
        /// scanning.
        /// </summary>
        private void ResetTagFirstSeenTimes()
        {
            lock (tagListLock)
            {

                tagFirstSeenTime.Clear();
                lastTagResetTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Runs on the UI thread because ObservableInvalidScannedItems is bound. The count is
        /// zeroed together with the list so the display stays consistent.
        /// </summary>
        public async Task ClearInvalid()
        {
            try
            {
                await RunOnUiThread(() =>
                {
                    lock (tagListLock)
                    {
                        ResetTagFirstSeenTimes();

                        InvalidScannedItems.Clear();
                        ObservableInvalidScannedItems.Clear();
                        InvalidSerialCount = 0;
                    }
                });
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Clears both the valid and the invalid side, then reloads the order from the server and
        /// rebuilds the summary, which then shows 0 received. _isReloading stays true until the
        /// reload finishes and is reset in the catch as well, so a failure does not leave tag
        /// handling switched off. ScannedPallets is emptied too, so Submit sends nothing until new
        /// pallets are scanned.
        /// </summary>
        public async Task ClearAll()
        {
            try
            {
                _isReloading = true;
                await RunOnUiThread(() =>
                {
                    lock (tagListLock)
                    {
                        processedEpcNumbers.Clear();
                        ScannedItems.Clear();
                        ScannedPallets.Clear();
                        processedPallets.Clear();
                        ObservableScannedItems.Clear();
                        IssuanceItems.Clear();
                        ObservableIssuanceItems.Clear();
                        ValidSerialCount = 0;
                        ClearTempLists();


                    }
                });
                await ClearInvalid();
                await LoadIssuanceItems();
                _isReloading = false;
                UpdateOrderSummary();
            }
            catch (Exception ex)
            {
                _isReloading = false;
                ViewHelper.ShowError(ex);
            }
        }
        /// <summary>
        /// Declared async void, so errors are caught here and shown rather than passed to the
        /// caller. Admin status is an exact, case-sensitive match on the username.
        /// </summary>
        public async void CheckAdmin()
        {
            try
            {
                await RunOnUiThread(() =>
                {
                    IsAdmin = _userSettings.Username == "site.admin";
                });
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex.Message);
            }
        }
        /// <summary>
        /// A settings file that is missing or has an empty prefix list leaves TagPrefixes empty, so
        /// no prefix filtering happens.
        /// </summary>
        private async Task LoadPrefixes()
        {
            SettingsManager<TagPrefixSettings> tagPrefixSettingsManager = new("issuancePrefixSettings.json");
            try
            {
                var settings = tagPrefixSettingsManager.LoadSettings();
                if (settings?.Prefixes != null && settings.Prefixes.Any())
                {
                    await RunOnUiThread(() =>
                    {
                        TagPrefixes = settings.Prefixes;
                        // The TagPrefixes setter has already produced this same joined string, so
                        // this assignment finds no change and raises nothing.
                        TagPrefix = string.Join("|", settings.Prefixes);
                    });
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }
        /// <summary>
        /// Stores the putaway pallet serials in PalletItems when the server returns any. Otherwise
        /// the previous value stays.
        /// </summary>
        private async Task LoadPallets()
        {
            try
            {
                SpinnerWindow spinnerWindow = new SpinnerWindow("Please wait...");
                spinnerWindow.Show();

                var resp = await SyncService.CheckPutawayPallet(_userSettings.Token);

                spinnerWindow.Close();
                if (resp.Success && resp.SerialList.Any())
                {
                    await RunOnUiThread(() =>
                    {
                        PalletItems = resp.SerialList;
                    });
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Same shape as StopScanning: the request runs on a pool thread while the modal loading
        /// window blocks the UI thread, and the task closes the window. A non-empty reply replaces
        /// both item lists as new instances so bindings see the change. An empty or failed reply
        /// keeps the lists as they were and, unless afterSubmission is true, shows "No issuance
        /// orders found" and sets NoItems.
        /// </summary>
        public async Task LoadIssuanceItems(bool afterSubmission = false)
        {
            LoadingWindow loadingWindow = null;
            try
            {
                // Show a loading window while executing
                loadingWindow = new LoadingWindow("Fetching Order", "Loading...", 0);

                var task = Task.Run(async () =>
                {
                    try
                    {
                        var query = new JsonOrderQuery()
                        {
                            IsPutaway = false,
                            IsReceiving = false,
                            Orders = $"{IssuanceOrder.OrderId}"
                        };

                        var resp = await SyncService.GetMultiDeliveryOrderSerials(_userSettings.Token, query);

                        if (resp.Success && resp.SerialNos.Any())
                        {
                            await RunOnUiThread(() =>
                            {
                                IssuanceItems = new List<JsonSerial>(resp.SerialNos);
                                ObservableIssuanceItems = new ObservableCollection<JsonSerial>(IssuanceItems);
                                UpdateOrderSummary();
                            });

                            Application.Current.Dispatcher.BeginInvoke(new Action(async () =>
                            {
                                await loadingWindow.CloseAsync();
                            }));

                            return true;
                        }

                        await Application.Current.Dispatcher.InvokeAsync(async () =>
                        {
                            await loadingWindow.CloseAsync();
                        });

                        if (!afterSubmission)
                        {
                            await RunOnUiThread(() =>
                            {
                                // Show msg
                                MessageWindow messageWindow = new MessageWindow("No issuance orders found");
                                messageWindow.ShowDialog();
                                NoItems = true;
                            });
                        }

                        return false;
                    }
                    catch (Exception)
                    {
                        Application.Current.Dispatcher.BeginInvoke(() =>
                        {
                            loadingWindow?.ForceClose();
                        });
                        throw;
                    }
                });

                // Show the loading window while the task completes
                loadingWindow.ShowDialog();

                await task;
            }
            catch (Exception ex)
            {
                loadingWindow?.ForceClose();
                ViewHelper.ShowError(ex);
            }
        }

        #region HELPER
        /// <summary>
        /// The ReaderFilterWindow instance is not kept. Only the static
        /// ReaderFilterWindow.StationList read after construction is used later, by
        /// ProcessScannedTags. An empty list is reported, and with no stations no tag can be
        /// accepted.
        /// </summary>
        private void InitializeReaderFilters(int dockingGate)
        {
            try
            {
                new ReaderFilterWindow(dockingGate);

                // Check if StationList is populated
                if (ReaderFilterWindow.StationList == null || !ReaderFilterWindow.StationList.Any())
                {
                    ViewHelper.ShowError("Failed to initialize reader filters - StationList is empty");
                    return;
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError("Error initializing reader filters: " + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Returns (submitted, fully fulfilled). It asks for confirmation, builds both request
        /// lists from ScannedItems in one pass, and sends them only when ScannedPallets has
        /// entries. Depalletizing goes first, and the delivery order update runs only if it
        /// succeeds. A cancelled dialog or an empty ScannedPallets returns (false, false) with no
        /// message.
        /// </summary>
        public async Task<(bool, bool)> Submit()
        {
            var window = new SubmitWindow("Are you sure want to submit?");
            window.ShowDialog();
            if (window.Result)
            {
                var submitItems = new List<JsonItemSerial>();
                var depalletizeItems = new List<JsonItemSerial>();

                await RunOnUiThread(() =>
                {
                    // Single loop to handle both request types
                    foreach (var item in ScannedItems)
                    {
                        // Create submit request items
                        submitItems.Add(new JsonItemSerial
                        {
                            DeliveryOrderSerialId = item.DeliveryOrderSerialId,
                            OrderId = item.OrderId
                        });

                        // Create depalletize request items

                        depalletizeItems.Add(new JsonItemSerial
                        {
                            SerialNo = item.SerialNo,
                            EpcNo = item.EpcNo
                        });
                    }

                    // Assign the lists to ViewModel
                    SubmitItemSerials = submitItems;
                    DepalletizeItemSerials = depalletizeItems;
                });

                // Create both request types
                var submitList = new JsonItemSerialList
                {
                    Warehouse = new JsonLocation
                    {
                        Code = _userSettings.StoreCode,
                        WarehouseId = _userSettings.WarehouseId
                    },
                    ItemSerialList = SubmitItemSerials
                };

                var depalletizeList = new JsonItemSerialList
                {
                    Warehouse = new JsonLocation
                    {
                        Code = _userSettings.StoreCode,
                        WarehouseId = _userSettings.WarehouseId
                    },
                    ItemSerialList = DepalletizeItemSerials,
                    IsPalletize = false
                };

                if (ScannedPallets.Any())
                {
                    var response = await SyncService.UpdatePallet_New(_userSettings.Token, depalletizeList);

                    if (response.Success)
                    {
                        var orderResponse = await SyncService.UpdateDeliveryOrderBySerials(_userSettings.Token, submitList);

                        if (orderResponse.Success)
                        {
                            await RunOnUiThread(() =>
                            {
                                SubmitItemSerials.Clear();
                            });
                            // After this, OrderSummaryList is the one rebuilt by ClearAll: the
                            // reloaded order with ReceivedQuantity 0. An order therefore counts as
                            // fulfilled below only when 0 ≥ TotalQuantity, that is when the reload
                            // left IssuanceItems empty. For example, if the reload returns no
                            // serials, Total is 0 and Received is 0, and the order is posted.
                            await ClearAll();

                            // Check if the submitted order is fully fulfilled and auto-trigger integration posting
                            var fulfilledOrders = OrderSummaryList
                                .Where(order => order.ReceivedQuantity >= order.TotalQuantity)
                                .Select(order => order.OrderNo)
                                .ToList();

                            bool isFullyFulfilled = fulfilledOrders.Contains(IssuanceOrder.OrderNo);

                            if (fulfilledOrders.Any())
                            {
                                var integrationResp = await SyncService.UpdateDeliveryOrderBySerialsIntegration(_userSettings.Token, fulfilledOrders);

                                if (integrationResp.Success)
                                {
                                    MessageWindow messageWindow = new MessageWindow("Update and posting success");
                                    messageWindow.ShowDialog();
                                }
                                else
                                {
                                    MessageWindow messageWindow = new MessageWindow("Update success but posting failed");
                                    messageWindow.ShowDialog();
                                }
                            }
                            else
                            {
                                MessageWindow messageWindow = new MessageWindow("Update success");
                                messageWindow.ShowDialog();
                            }

                            return (true, isFullyFulfilled);
                        }
                        else
                        {
                            MessageWindow messageWindow = new MessageWindow(orderResponse.Message);
                            messageWindow.ShowDialog();
                            return (false, false);
                        }
                    }
                    else
                    {
                        MessageWindow messageWindow = new MessageWindow(response.Message);
                        messageWindow.ShowDialog();
                        return (false, false);
                    }
                }
            }
            return (false, false);
        }

        #region Properties
        public bool IsAdmin
        {
            get => isAdmin;
            set
            {
                if (isAdmin != value)
                {
                    isAdmin = value;
                    OnPropertyChanged("IsAdmin");
                }
            }
        }

        public bool NoItems
        {
            get => noItems;
            set
            {
                if (noItems != value)
                {
                    noItems = value;
                    OnPropertyChanged("NoItems");
                }
            }
        }


        /// <summary>
        /// Dropping to false while a scan runs starts StopScanning without awaiting it, so the
        /// setter returns before processing finishes.
        /// </summary>
        public bool IsServerConnected
        {
            get => _isServerConnected;
            set
            {
                if (_isServerConnected != value)
                {
                    _isServerConnected = value;
                    OnPropertyChanged(nameof(IsServerConnected));
                    // Stop scanning if connection is lost
                    if (!value && IsScanning)
                    {
                        StopScanning();
                    }
                }
            }
        }
        /// <summary>
        /// TagPrefixDisplay and HasPrefix are computed from TagPrefixes, and they are notified here
        /// because TagPrefix is rewritten whenever TagPrefixes changes.
        /// </summary>
        public string TagPrefix
        {
            get => tagPrefix;
            set
            {
                if (tagPrefix != value)
                {
                    tagPrefix = value;
                    OnPropertyChanged("TagPrefix");
                    OnPropertyChanged("TagPrefixDisplay");
                    OnPropertyChanged("HasPrefix");
                }
            }
        }

        /// <summary>
        /// For example, two prefixes give "Enabled (2)", and none gives "No Prefix".
        /// </summary>
        public string TagPrefixDisplay => TagPrefixes?.Any() == true
                ? $"Enabled ({TagPrefixes.Count})"
                : "No Prefix";

        public bool HasPrefix => TagPrefixes?.Any() == true;

        public string SelectedOrderNo
        {
            get => selectedOrderNo;
            set
            {
                if (selectedOrderNo != value)
                {
                    selectedOrderNo = value;
                    OnPropertyChanged("SelectedOrderNo");
                }
            }
        }

        public List<JsonItemSerial> SubmitItemSerials
        {
            get => submitItemSerials;
            set
            {
                if (submitItemSerials != value)
                {
                    submitItemSerials = value;
                    OnPropertyChanged("SubmitItemSerials");
                }
            }
        }

        public List<JsonItemSerial> DepalletizeItemSerials
        {
            get => depalletizeItemSerials;
            set
            {
                if (depalletizeItemSerials != value)
                {
                    depalletizeItemSerials = value;
                    OnPropertyChanged("DepalletizeItemSerials");
                }
            }
        }

        public bool MqttIsConnected
        {
            get => mqttIsConnected;
            set
            {
                if (mqttIsConnected != value)
                {
                    mqttIsConnected = value;
                    OnPropertyChanged(nameof(MqttIsConnected));
                }
            }
        }

        public int ValidSerialCount
        {
            get => validSerialCount;
            set
            {
                if (validSerialCount != value)
                {
                    validSerialCount = value;
                    OnPropertyChanged(nameof(ValidSerialCount));
                }
            }
        }
        public HashSet<string> TempScannedSerials
        {
            get => tempScannedSerials;
            set
            {
                if (tempScannedSerials != value)
                {
                    tempScannedSerials = value;
                    OnPropertyChanged(nameof(TempScannedSerials));
                }
            }
        }

        public List<JsonSerial> TempValidList
        {
            get => tempValidList;
            set
            {
                if (tempValidList != value)
                {
                    tempValidList = value;
                    OnPropertyChanged(nameof(TempValidList));
                }
            }
        }


        public List<string> TempInvalidList
        {
            get => tempInvalidList;
            set
            {
                if (tempInvalidList != value)
                {
                    tempInvalidList = value;
                    OnPropertyChanged(nameof(TempInvalidList));
                }
            }
        }

        public HashSet<string> TempQueriedItems
        {
            get => tempQueriedItems;
            set
            {
                if (tempQueriedItems != value)
                {
                    tempQueriedItems = value;
                    OnPropertyChanged(nameof(TempQueriedItems));
                }
            }
        }

        public int InvalidSerialCount
        {
            get => invalidSerialCount;
            set
            {
                if (invalidSerialCount != value)
                {
                    invalidSerialCount = value;
                    OnPropertyChanged(nameof(InvalidSerialCount));
                }
            }
        }

        /// <summary>
        /// Gets or sets the current docking gate number.
        /// </summary>
        public int DockingGate
        {
            get => dockingGate;
            set
            {
                if (dockingGate != value)
                {
                    dockingGate = value;
                    OnPropertyChanged("DockingGate");
                }
            }
        }

        public int PendingCount
        {
            get => pendingCount;
            set
            {
                if (pendingCount != value)
                {
                    pendingCount = value;
                    OnPropertyChanged("PendingCount");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of scanned pallets.
        /// </summary>
        public List<string> ScannedPallets
        {
            get => scannedPallets;
            set
            {
                if (scannedPallets != value)
                {
                    scannedPallets = value;
                    OnPropertyChanged("ScannedPallets");
                }
            }
        }

        /// <summary>
        /// Gets or sets the observable collection of scanned pallets.
        /// </summary>
        public ObservableCollection<JsonPalletItems> ObservableScannedPallets
        {
            get => observableScannedPallets;
            set
            {
                if (observableScannedPallets != value)
                {
                    observableScannedPallets = value;
                    OnPropertyChanged("ObservableScannedPallets");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of scanned items.
        /// </summary>
        public List<JsonSerial> ScannedItems
        {
            get => scannedItems;
            set
            {
                if (scannedItems != value)
                {
                    scannedItems = value;
                    OnPropertyChanged("ScannedItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the issuance order.
        /// </summary>
        public JsonOrder IssuanceOrder
        {
            get => issuanceOrder;
            set
            {
                if (issuanceOrder != value)
                {
                    issuanceOrder = value;
                    OnPropertyChanged("IssuanceOrder");
                }
            }
        }

        /// <summary>
        /// Gets or sets the observable collection of scanned items.
        /// </summary>
        public ObservableCollection<JsonSerial> ObservableScannedItems
        {
            get => observableScannedItems;
            set
            {
                if (observableScannedItems != value)
                {
                    observableScannedItems = value;
                    OnPropertyChanged("ObservableScannedItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the observable collection of invalid scanned items.
        /// </summary>
        public ObservableCollection<JsonSerial> ObservableInvalidScannedItems
        {
            get => observableInvalidScannedItems;
            set
            {
                if (observableInvalidScannedItems != value)
                {
                    observableInvalidScannedItems = value;
                    OnPropertyChanged("ObservableInvalidScannedItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of invalid scanned items.
        /// </summary>
        public List<JsonSerial> InvalidScannedItems
        {
            get => invalidScannedItems;
            set
            {
                if (invalidScannedItems != value)
                {
                    invalidScannedItems = value;
                    OnPropertyChanged("InvalidScannedItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of issuance items.
        /// </summary>
        public List<JsonSerial> IssuanceItems
        {
            get => issuanceItems;
            set
            {
                if (issuanceItems != value)
                {
                    issuanceItems = value;
                    OnPropertyChanged("IssuanceItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of attached serials.
        /// </summary>
        public List<AttachedItem> AttachedSerials
        {
            get => attachedSerials;
            set
            {
                if (attachedSerials != value)
                {
                    attachedSerials = value;
                    OnPropertyChanged("AttachedSerials");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of pallet items.
        /// </summary>
        public List<JsonItemSerial> PalletItems
        {
            get => palletItems;
            set
            {
                if (palletItems != value)
                {
                    palletItems = value;
                    OnPropertyChanged("PalletItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets the observable collection of issuance items.
        /// </summary>
        public ObservableCollection<JsonSerial> ObservableIssuanceItems
        {
            get => observableIssuanceItems;
            set
            {
                if (observableIssuanceItems != value)
                {
                    observableIssuanceItems = value;
                    OnPropertyChanged("ObservableIssuanceItems");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether scanning is in progress.
        /// </summary>
        public bool IsScanning
        {
            get => isScanning;
            set
            {
                if (isScanning != value)
                {
                    isScanning = value;
                    OnPropertyChanged("IsScanning");
                }
            }
        }

        public ObservableCollection<OrderSummary> OrderSummaryList
        {
            get => orderSummaryList;
            set
            {
                if (orderSummaryList != value)
                {
                    orderSummaryList = value;
                    OnPropertyChanged("OrderSummaryList");
                }
            }
        }


        /// <summary>
        /// Setting the list also rebuilds TagPrefix. For example, ["E28", "3000"] gives "E28|3000"
        /// and an empty list gives "".
        /// </summary>
        public List<string> TagPrefixes
        {
            get => _tagPrefixes;
            set
            {
                if (_tagPrefixes != value)
                {
                    _tagPrefixes = value;
                    OnPropertyChanged("TagPrefixes");
                    OnPropertyChanged("TagPrefixDisplay");
                    TagPrefix = _tagPrefixes.Any() ? string.Join("|", _tagPrefixes) : "";
                }
            }

        }

        public int ScanDuration
        {
            get => _scanDuration;
            set
            {
                if (_scanDuration != value)
                {
                    _scanDuration = value;
                    OnPropertyChanged("ScanDuration");
                    OnPropertyChanged("ScanDurationDisplay");
                }
            }
        }

        /// <summary>
        /// For example, 5 shows as "5 Seconds".
        /// </summary>
        public string ScanDurationDisplay => $"{_scanDuration} Seconds";

        /// <summary>
        /// Rereads the duration so a change made in ScanDurationWindow applies to the next scan.
        /// </summary>
        public void RefreshScanDuration()
        {
            LoadScanDuration();
        }

        private void LoadScanDuration()
        {
            try
            {
                ScanDuration = IxnoTec.Windows.ScanDurationWindow.GetScanDuration();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
                // Any failure to read the stored duration falls back to a 5-second scan.
                ScanDuration = 5;
            }
        }

        /// <summary>
        /// True for one second after SetWindowClosedTime. A check 400 ms after the window closed
        /// gives 400 &lt; 1000, so it is true, and a check at 1200 ms is false.
        /// </summary>
        public bool IsInSubmitCooldown => (DateTime.Now - _lastWindowClosedTime).TotalMilliseconds < SUBMIT_COOLDOWN_MS;

        public string CurrentDate
        {
            get => _currentDate;
            set
            {
                if (_currentDate != value)
                {
                    _currentDate = value;
                    OnPropertyChanged(nameof(CurrentDate));
                }
            }
        }

        public string CurrentTime
        {
            get => _currentTime;
            set
            {
                if (_currentTime != value)
                {
                    _currentTime = value;
                    OnPropertyChanged(nameof(CurrentTime));
                }
            }
        }

        public void SetWindowClosedTime()
        {
            _lastWindowClosedTime = DateTime.Now;
        }

        /// <summary>
        /// Event handler for Tag Reset Timer.
        /// Resets tag timings every 3 minutes.
        /// </summary>
        private void TagResetTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // This handler runs on a timer pool thread every 180000 ms once started. It only acts
            // during a scan, and the reset means every tag has to stay visible for its full
            // HoldSec again before it is accepted.
            try
            {
                // Check if scanning is active; if yes, reset tag counts
                if (IsScanning)
                {
                    ResetTagFirstSeenTimes();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Event handler for DateTime Timer.
        /// Updates CurrentDate and CurrentTime every second.
        /// </summary>
        private void DateTimeTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateCurrentDateTime();
        }

        /// <summary>
        /// Formats the time on the calling thread, then sets both bound properties through
        /// RunOnUiThread without waiting for them. The date uses the current culture's abbreviated
        /// month name, a two-digit day and a four-digit year. The time uses a 24-hour clock.
        /// </summary>
        private void UpdateCurrentDateTime()
        {
            var now = DateTime.Now;
            var newDate = now.ToString("MMM dd, yyyy");
            var newTime = now.ToString("HH:mm:ss");

            RunOnUiThread(() =>
            {
                CurrentDate = newDate;
                CurrentTime = newTime;
            });
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised from a background thread, the event is queued to the dispatcher, so bound views
        /// always see it on the UI thread and the setter returns without waiting. On the UI thread,
        /// or with no Application, it fires immediately.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (Application.Current?.Dispatcher?.CheckAccess() == false)
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                });
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Shape of one MQTT tag message. Only Data is read, and deserialisation matches property
        /// names case-insensitively.
        /// </summary>
        public class TagData
        {
            public TagDataDetail Data { get; set; }
            public string Timestamp { get; set; }
            public string Type { get; set; }
        }
        /// <summary>
        /// IdHex is the tag ID, upper-cased before any comparison. Antenna is matched to an
        /// AntennaId, and PeakRssi and Reads are compared with that antenna's Rssi and TagCount
        /// thresholds.
        /// </summary>
        public class TagDataDetail
        {
            public int Antenna { get; set; }
            public int EventNum { get; set; }
            public string Format { get; set; }
            public string IdHex { get; set; }
            public int PeakRssi { get; set; }
            public int Reads { get; set; }
        }
    }
}
