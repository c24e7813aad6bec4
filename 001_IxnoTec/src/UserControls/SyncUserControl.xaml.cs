/*
 * Runs a background loop that pushes locally stored sold-serial and anti-theft records to a
 * server, then pulls RFID reader settings and item serials into local MongoDB collections, writing
 * progress to an on-screen log viewer. The constructor loads settings, shows the last sync time,
 * starts a five-minute log-clearing timer and starts the loop. Each pass checks that the
 * configured server answers, reloads settings and runs PerformServerSync under a lock. That pass
 * refreshes the token, posts pending data, picks a full or incremental sync, fetches readers, and
 * pages through serials, recording LastSync on success. Settings are shared through _appSettings,
 * which is read from and written back to the a_app_settings collection.
 */
using IxnoTec.Helpers;
using System.Windows.Controls;
using static System.Net.WebRequestMethods;
using System.Net.NetworkInformation;
using System.Net;
using IxnoTec.Models;
using IxnoTec.Services;
using System.Timers;
using IxnoTec.ViewModels;
using System.Text.Json.Nodes;
using RestSharp;
using Newtonsoft.Json;
using System.Net.Http;
using Polly;
using Polly.Wrap;
using Polly.Retry;
using RestSharp.Authenticators;
using JsonDataClass;
using JsonDataClass.Sync;
using System.Text.Json;
using JsonDataClass.Mongo;
using MongoDB.Driver;
using System.Windows;
using XceedControlsNET.controls;
using ReaderModel = JsonDataClass.Mongo.ReaderModel;

namespace IxnoTec.UserControls
{
    /// <summary>
    /// Interaction logic for SyncUserControl.xaml
    /// </summary>
    public partial class SyncUserControl : UserControl
    {
        /// <summary>
        /// Source for the running sync loop. Each StartSync cancels the previous source and
        /// replaces it.
        /// </summary>
        private CancellationTokenSource ts;
        /// <summary>
        /// Serializes PerformServerSync, so a loop finishing its pass after a restart cannot run at
        /// the same time as the new loop's first pass.
        /// </summary>
        private readonly object lockObject;
        /// <summary>
        /// In-memory copy of the last completed sync time. While it is null and AlwaysFullSync is
        /// off, each pass does a full sync.
        /// </summary>
        private DateTime? lastSyncDate;
        /// <summary>
        /// Date chosen in the picker. For an incremental sync it takes precedence over LastSync. It
        /// is cleared after a serial download that completes.
        /// </summary>
        private DateTime? selectedDate;
        /// <summary>
        /// Replaced as a whole by LoadSettings. This default instance stays only while nothing is
        /// stored.
        /// </summary>
        private AppSettings _appSettings = new AppSettings();
        private System.Timers.Timer clearTimer;
        private SyncUserControlViewModel _viewModel;
        /// <summary>
        /// Read by the sync loop at the top of each pass. Close sets it.
        /// </summary>
        public bool IsClosing = false;
        public SyncUserControl()
        {
            // The log viewer must exist before LoadSettings runs, since a load error is written to
            // it.
            InitializeComponent();
            lockObject = new object();
            // Settings are read before the view model is built, so LastSync is known when the
            // display time is set.
            LoadSettings();
            DataContext = _viewModel = new SyncUserControlViewModel();
            if (_appSettings.LastSync.HasValue)
            {
                // The stored LastSync is converted to this Windows time zone ID for display only.
                // FindSystemTimeZoneById throws if the ID is not present on the machine.
                TimeZoneInfo malaysiaZone = TimeZoneInfo.FindSystemTimeZoneById("Singapore Standard Time");
                _viewModel.SyncTime = TimeZoneInfo.ConvertTime(_appSettings.LastSync.Value, malaysiaZone);
            }
            lastSyncDate = _appSettings.LastSync;
            // 300000 ms is five minutes. With AutoReset on, the log is cleared every five minutes.
            clearTimer = new System.Timers.Timer(300000);
            clearTimer.Elapsed += ClearTimer_Elapsed;
            clearTimer.AutoReset = true;
            clearTimer.Start();
            // The first pass starts right away, without waiting for an interval.
            StartSync();
        }

        /// <summary>
        /// Awaits SyncService.ApiLogin with the stored credentials. On success it stores the token
        /// and its expiry and persists them. A failed response is logged only when showLog is true.
        /// Exceptions are logged and not rethrown, so the caller carries on with the old token.
        /// </summary>
        private async Task LoginApi(bool showLog = false)
        {
            try
            {
                Log("Trying to login...");
                var response = await SyncService.ApiLogin(_appSettings.Username, _appSettings.Password);
                if (response.Success)
                {
                    _appSettings.Token = response.AuthHeader.Token;
                    _appSettings.ValidTill = response.AuthHeader.ValidTill;
                    SaveSettings();
                    Log("Login Successfully");
                }
                else if (!response.Success && showLog)
                {
                    Log("Failed to login, Error: " + response.Message);
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                LogHelper.LogError(ex);
            }
        }
        private void CheckToken()
        {
            try
            {
                // Login is retried only once the stored ValidTill has passed, and a failure is
                // shown in the log. The pass waits for it, so it goes on with the new token.
                if (_appSettings.ValidTill < DateTime.Now)
                {
                    // Blocks the loop's worker thread until the login ends. This keeps the token
                    // swap inside the locked pass, before any request that uses it.
                    LoginApi(true).Wait();
                }
            }
            catch (Exception ex)
            {
                LogError(ex);
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the clear is marshalled to the control's
        /// dispatcher. Invoke waits until it is done.
        /// </summary>
        private void ClearTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Call the function to clear the log
                Dispatcher.Invoke(() => { ClearLog(); });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        /// <summary>
        /// Writes one line in the normal style. The LogError overloads below use the error style,
        /// and the exception overload writes ex.ToString(), which includes the stack trace.
        /// </summary>
        private void Log(string log) 
        {
            logViewer.WriteLine(log, StringStyleEnum.normal); 
        }
        private void LogError(Exception ex)
        {
            logViewer.WriteLine(ex.ToString(), StringStyleEnum.errorText);
        }
        private void LogError(string err)
        {
            logViewer.WriteLine(err, StringStyleEnum.errorText);
        }
        private void ClearLog()
        { 
            logViewer.Clear();
        }

        /// <summary>
        /// A manual sync restarts the loop instead of running one extra pass. The new loop syncs at
        /// once, and the interval countdown starts over.
        /// </summary>
        private void syncBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                StartSync();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// The try/catch here covers only creating the source and queuing the task. The loop body
        /// runs on a thread-pool thread and is not awaited.
        /// </summary>
        private void StartSync()
        {
            try
            {
                // Cancelling the previous source makes its pending Task.Delay throw, which ends
                // that loop. A loop already inside PerformServerSync finishes that pass first and
                // then ends at its delay.
                if (ts != null)
                {
                    // Cancel the task if it is stuck (ie. internet connection)
                    ts.Cancel();
                }
                ts = new CancellationTokenSource();
                // Each loop keeps the token of its own start, so a restart cancels only the old one.
                var token = ts.Token;
                Task.Run(async () =>
                {
                    while (true)
                    {
                        // The flag is checked only before a pass. A close during the delay takes
                        // effect when the delay ends.
                        if (IsClosing)
                            break;
                        // When the server cannot be reached, the pass is skipped and the loop
                        // still waits a full interval.
                        if (CheckForInternetConnection())
                        {
                            // Settings are reloaded each pass, so stored changes to host, port,
                            // interval, batch size or credentials apply from the next pass.
                            LoadSettings();
                            PerformServerSync();
                        }
                        else
                        {
                            Log("No internet connection");
                        }
                        //Delay until next interval
                        await Task.Delay(_appSettings.SyncInterval*1000, token);
                        if (token.IsCancellationRequested)
                        {
                            Log("Task canceled");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void PerformServerSync()
        {
            lock (lockObject)
            {
                try
                {
                    // The picker and the sync button stay disabled for the whole pass. Both are
                    // re-enabled at the end, on either the success or the error path.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        syncDateTimePicker.IsEnabled = false;
                        syncBtn.IsEnabled = false;
                    });

                    // The token is renewed first, so every request below uses a current one.
                    CheckToken();
                    // Local records are posted before anything is pulled. Errors there are caught
                    // inside, so the download still runs.
                    GetPendingData();
                    Log("Getting data from cloud...");
                    DateTime? syncTime = null;
                    DateTime syncStart;
                    // A full sync leaves syncTime null, and that null is what the service calls
                    // receive.
                    if (_appSettings.AlwaysFullSync || !lastSyncDate.HasValue)
                    {
                        //full sync
                        MongoService.database.DropCollection("a_item_serial");
                        IMongoCollection<SerialModel> mgCollection = MongoService.database.GetCollection<SerialModel>("a_item_serial");
                        mgCollection.Indexes.CreateOne(new CreateIndexModel<SerialModel>(Builders<SerialModel>.IndexKeys.Ascending(x => x.Epc), new CreateIndexOptions { Unique = true }));

                        // The sync start time is captured here, before any download, and becomes
                        // LastSync only if the serial download below completes.
                        syncStart = DateTime.Now;
                    }
                    else
                    {
                        //sync by last sync date or selected date
                        syncTime = selectedDate ?? (_appSettings.LastSync ?? lastSyncDate);
                        // The start date is the picker date if set, otherwise the stored LastSync,
                        // otherwise the in-memory copy. If all three are null, syncTime stays
                        // null.
                        if (syncTime.HasValue)
                        {
                            syncTime = TimeZoneInfo.ConvertTime(syncTime.Value, TimeZoneInfo.FindSystemTimeZoneById("Singapore Standard Time"));
                        }
                        // Because this is taken before any request, the next incremental run
                        // starts from a time no later than this pass's first download.
                        syncStart = DateTime.Now;
                    }

                    //get readers
                    var defaultPolicy = Policy<JsonReaderCfgResponse>
                            .Handle<HttpRequestException>()
                            .OrResult(r => !r.Success)
                            .WaitAndRetry(retryCount: 5, sleepDurationProvider: _ => TimeSpan.FromSeconds(3));

                    var readersRes = defaultPolicy.Execute(() => SyncService.GetRfidReaderSettings(syncTime, _appSettings.Token));
                    if(readersRes.Success)
                    {
                        List<WriteModel<ReaderModel>> readersModelLst = new List<WriteModel<ReaderModel>>();
                        IMongoCollection<ReaderModel> readerCollection = MongoService.database.GetCollection<ReaderModel>("a_rfid_reader");
                        // Each reader is upserted by Model. ReplaceOne swaps in a document with
                        // only these three fields, and a Model not yet stored is inserted.
                        foreach (var reader in readersRes.Readers)
                        {
                            ReplaceOneModel<ReaderModel> replaceOneModel = new ReplaceOneModel<ReaderModel>(
                                Builders<ReaderModel>.Filter.Where(x => x.Model == reader.Model),
                                new ReaderModel
                                {
                                   Model = reader.Model,
                                   BufferTime = reader.BufferTime,
                                   WarehouseCode = reader.WarehouseCode,
                                })
                            {
                                IsUpsert = true
                            };
                            readersModelLst.Add(replaceOneModel);
                        }
                        readerCollection.BulkWrite(readersModelLst);
                    }

                    var serialCountPolicy = Policy<JsonSerialCountResponse>
                            .Handle<HttpRequestException>()
                            .OrResult(r => !r.Success) 
                            .WaitAndRetry(retryCount: 5, sleepDurationProvider: _ => TimeSpan.FromSeconds(3));
                    
                    // The count response supplies EndId to stop paging, the brand ids to filter
                    // serials and the warehouse list for IsReceived.
                    var serialCountRes = serialCountPolicy.Execute(() => SyncService.GetItemSerialsTotalCount(syncTime, _appSettings.Token));
                    if(serialCountRes.Success)
                    { 
                        // If StartId or EndId is not positive, or there are no brand ids, the
                        // download is skipped and LastSync is not advanced.
                        if(serialCountRes.StartId > 0 && serialCountRes.EndId > 0 && serialCountRes.ItemBrandIds != null)
                        {
                            LogHelper.LogIntegration(JsonConvert.SerializeObject(serialCountRes), true);
                            int batchsize = _appSettings.BatchSize;
                            DateTime? lastBatchTimestamp = null;
                            long lastIdOfBatch = 0;
                            bool allBatchesRetrieved = false;
                            bool batchFailed = false;
                            List<SerialModel> serialModelLst = new List<SerialModel>();
                            IMongoCollection<SerialModel> mgCollection = MongoService.database.GetCollection<SerialModel>("a_item_serial");
                            // Pages are keyed by the last UpdatedDate of the previous page, null
                            // for the first page. For example, with batch size 1000 and 2500
                            // serials, pages of 1000, 1000 and 500 are fetched, and the short
                            // third page ends the loop.
                            while (!allBatchesRetrieved)
                            {
                                var serialInfoPolicy = Policy<JsonSerialSoldInfoResponse>
                                        .Handle<HttpRequestException>()
                                        .OrResult(r => !r.Success)
                                        .WaitAndRetry(retryCount: 5, sleepDurationProvider: _ => TimeSpan.FromSeconds(3));

                                var serialInfoRes = serialInfoPolicy.Execute(() => SyncService.GetItemSerialsBySyncDate2(syncTime, batchsize, lastBatchTimestamp, _appSettings.Token));
                                if(serialInfoRes.Success)
                                {
                                    List<JsonSerialSoldInfo> serialInfo = serialInfoRes.Serials;
                                    // Serials whose brand is not in the count response's list are
                                    // dropped. IsReceived is kept only for warehouses in the list;
                                    // for example, a received serial in an unlisted warehouse is
                                    // stored as not received.
                                    HashSet<int> brandHashSet = new HashSet<int>(serialCountRes.ItemBrandIds);
                                    HashSet<string> warehouseHashSet = new HashSet<string>(serialCountRes.WarehouseList);
                                    serialModelLst = serialInfo.Where(x => brandHashSet.Contains(x.ItemBrandId)).Select(serial => new SerialModel
                                    {
                                        Epc = serial.Epc,
                                        ItemMasterCode = serial.ItemMasterCode,
                                        ItemUomCode = serial.ItemUomCode,
                                        WarehouseCode = serial.WarehouseCode,
                                        IsReceived = warehouseHashSet.Contains(serial.WarehouseCode) ? serial.IsReceived : false,
                                        IsSold = serial.IsSold,
                                        UpdatedDate = serial.IsSold ? new DateTimeOffset(DateTime.Now) : null
                                    }).ToList();
                                    try
                                    {
                                        var bulkOps = new List<WriteModel<SerialModel>>();
                                        foreach (var serial in serialModelLst)
                                        {
                                            // Upserts by Epc and sets these fields, stamping
                                            // UpdatedDate with the local time for every serial. An
                                            // Epc not yet stored is inserted.
                                            var filter = Builders<SerialModel>.Filter.Eq(x => x.Epc, serial.Epc);
                                            var update = Builders<SerialModel>.Update
                                                .Set(x => x.ItemMasterCode, serial.ItemMasterCode)
                                                .Set(x => x.ItemUomCode, serial.ItemUomCode)
                                                .Set(x => x.WarehouseCode, serial.WarehouseCode)
                                                .Set(x => x.IsReceived, serial.IsReceived)
                                                .Set(x => x.IsSold, serial.IsSold)
                                                .Set(x => x.UpdatedDate, new DateTimeOffset(DateTime.Now));
                                            var upsertModel = new UpdateOneModel<SerialModel>(filter, update)
                                            {
                                                IsUpsert = true
                                            };
                                            bulkOps.Add(upsertModel);
                                        }
                                        // If every serial on the page was filtered out, nothing is
                                        // written, but paging goes on.
                                        if (bulkOps.Any())
                                        {
                                            // Unordered bulk write, so one failing upsert does not
                                            // stop the rest of the batch. Paging still moves past
                                            // this batch, but LastSync is then not advanced.
                                            mgCollection.BulkWrite(bulkOps, new BulkWriteOptions { IsOrdered = false });
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        LogHelper.LogWrite(ex.Message);
                                        batchFailed = true;
                                    }
                                    // The cursor comes from the unfiltered page, so a fully
                                    // filtered page still moves paging forward. On an empty page,
                                    // LastOrDefault gives 0 and null.
                                    lastIdOfBatch = serialInfo.Select(x => x.ItemSerialId).LastOrDefault();
                                    lastBatchTimestamp = serialInfo.Select(x => x.UpdatedDate).LastOrDefault(); // Get the last item's timestamp
                                }
                                else
                                {
                                    // Reached once the retries are used up. The details are
                                    // logged, the pass is marked failed and paging stops.
                                    LogHelper.LogWrite($"Message: {serialInfoRes.Message}, StartId: {serialCountRes.StartId}, EndId: {serialCountRes.EndId}, Brands: {string.Join(", ", serialCountRes.ItemBrandIds)}, LastBatchTimestamp: {lastBatchTimestamp}");
                                    Log("Serial sync failed");
                                    batchFailed = true;
                                    allBatchesRetrieved = true; //terminate if error encountered
                                    break;
                                }
                                Log("Serial sync in progress...");
                                if (lastIdOfBatch == serialCountRes.EndId || serialInfoRes.Serials.Count < batchsize)
                                {
                                    allBatchesRetrieved = true; // Terminate the loop after the last batch
                                }
                            }
                            // Reloads settings so the save writes the stored values plus the new
                            // LastSync, not the copy read at the start of this run. After a failed
                            // batch LastSync stays, so the next pass asks from the same date again.
                            if (!batchFailed)
                            {
                                LoadSettings();
                                selectedDate = null;
                                // LastSync in memory, in storage and in the view model all become
                                // syncStart. The picker date is dropped, so the next pass starts
                                // from LastSync.
                                _appSettings.LastSync = lastSyncDate = syncStart;
                                _viewModel.SyncTime = lastSyncDate;
                                SaveSettings();
                            }
                        }
                    }
                    // Runs on the application dispatcher because this method runs on the loop's
                    // worker thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        syncDateTimePicker.SelectedDateTime = null;
                        syncBtn.IsEnabled = true;
                        syncDateTimePicker.IsEnabled = true;
                    });
                }
                catch (Exception ex)
                {
                    // Errors end the rest of the pass. They go to the file log only, and the
                    // controls are re-enabled.
                    LogHelper.LogError(ex);
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        syncDateTimePicker.SelectedDateTime = null;
                        syncBtn.IsEnabled = true;
                        syncDateTimePicker.IsEnabled = true;
                    });
                }
                // Logged after every pass, success or not. The time shown is approximate, because
                // the delay starts only after this line.
                Log($"Sync completed. Next auto sync will start at {DateTime.Now.AddSeconds(_appSettings.SyncInterval)}");
            }
        }
        /// <summary>
        /// Reads every document from both local collections into memory and posts them in batches
        /// of 1000.
        /// </summary>
        private void GetPendingData()
        { 
            try
            {
                Log("Checking pending local data...");
                var soldSerialCollection = MongoService.database.GetCollection<MarkSoldSerialModel>("a_sold_serial");
                List<MarkSoldSerialModel> soldSerialLst = soldSerialCollection.AsQueryable().ToList();
                var antiTheftLogCollection = MongoService.database.GetCollection<AntiTheftLogModel>("a_anti_theft_log");
                List<AntiTheftLogModel> antiTheftLogLst = antiTheftLogCollection.AsQueryable().ToList();
                if ((soldSerialLst != null && soldSerialLst.Count > 0) || (antiTheftLogLst != null && antiTheftLogLst.Count > 0))
                {
                    Log("Posting data to cloud...");
                    if (soldSerialLst != null && soldSerialLst.Count > 0)
                    {
                        // The batch count is ceil(count / 1000), with a minimum of 1. For example,
                        // 2500 records give 3 batches: 1000, 1000 and 500.
                        var noOfBatches = Math.Ceiling((decimal)soldSerialLst.Count / 1000) <= 1 ? 1 : Math.Ceiling((decimal)soldSerialLst.Count / 1000);
                        for (int i = 0; i < noOfBatches; i++)
                        {
                            var batchedList = i > 0 ? soldSerialLst.Skip(i * 1000).Take(1000).ToList() : soldSerialLst.Take(1000).ToList();

                            var defaultPolicy = Policy<JsonPostingResponse>
                                .Handle<HttpRequestException>()
                                .OrResult(r => !r.Success)
                                .WaitAndRetry(retryCount: 5, sleepDurationProvider: _ => TimeSpan.FromSeconds(3)); //delay 3 sec before trigger retry

                            // A batch still failing after retries stays stored, and the loop moves
                            // on to the next batch. An exception after retries goes to the catch
                            // below, which skips the remaining batches and the anti-theft posting
                            // for this pass.
                            var res = defaultPolicy.Execute(() => SyncService.UpdateItemSerialsMySql(_appSettings.ServerHost, _appSettings.ServerPort, batchedList, _appSettings.Token));
                            // Local records are deleted only after the cloud accepts the batch, by
                            // their ids. A failed batch stays in the store for the next sync.
                            if (res.Success)
                            {
                                soldSerialCollection.DeleteMany(Builders<MarkSoldSerialModel>.Filter.In(x => x.Id, batchedList.Select(b => b.Id)));
                                // For example, the second of three accepted batches gives i = 1,
                                // so (1 + 1) / 3 * 100 is logged as 66.67. Failed batches log
                                // nothing.
                                var percentage = (((float)i + 1) / (float)noOfBatches * 100f).ToString("0.00");
                                Log($"Sold serial local sync completion percentage: {percentage}%");
                            }
                        }
                    }
                    // Same batching, retry and delete-after-acceptance pattern as the sold
                    // serials. Records added after the read are untouched, since deletion is by
                    // the ids that were posted.
                    if (antiTheftLogLst != null && antiTheftLogLst.Count > 0)
                    {
                        var noOfBatches = Math.Ceiling((decimal)antiTheftLogLst.Count / 1000) <= 1 ? 1 : Math.Ceiling((decimal)antiTheftLogLst.Count / 1000);
                        for (int i = 0; i < noOfBatches; i++)
                        {
                            var batchedList = i > 0 ? antiTheftLogLst.Skip(i * 1000).Take(1000).ToList() : antiTheftLogLst.Take(1000).ToList();

                            var defaultPolicy = Policy<JsonPostingResponse>
                                .Handle<HttpRequestException>()
                                .OrResult(r => !r.Success)
                                .WaitAndRetry(retryCount: 5, sleepDurationProvider: _ => TimeSpan.FromSeconds(3)); //delay 3 sec before trigger retry

                            var res = defaultPolicy.Execute(() => SyncService.UpdateAntiTheftLogMySql(_appSettings.ServerHost, _appSettings.ServerPort, batchedList, _appSettings.Token));
                            if (res.Success)
                            {
                                antiTheftLogCollection.DeleteMany(Builders<AntiTheftLogModel>.Filter.In(x => x.Id, batchedList.Select(b => b.Id)));
                                var percentage = (((float)i + 1) / (float)noOfBatches * 100f).ToString("0.00");
                                Log($"Anti-theft local sync completion percentage: {percentage}%");
                            }
                        }
                    }
                }
                else
                {
                    Log("No pending local data...");
                }
            }
            catch (Exception exc)
            {
                // The error is logged and swallowed, so the caller goes on to the download.
                Log($"Execution Error on Updating Pending Data, Error Message: {exc.Message}");
                LogHelper.LogError(exc);
            }
        }

        /// <summary>
        /// Checks the configured server rather than the internet at large: it requests the server
        /// root, using https only when the port is 443. Any exception counts as no connection,
        /// including a timeout after timeoutMs (10 s by default) or an HTTP error status, which
        /// GetResponse raises as a WebException.
        /// </summary>
        private bool CheckForInternetConnection(int timeoutMs = 10000, string url = null)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new UriBuilder()
                {
                    Host = _appSettings.ServerHost,
                    Port = _appSettings.ServerPort,
                    Scheme = _appSettings.ServerPort == 443 ? "https" : "http"
                }.ToString());
                webRequest.KeepAlive = false;
                webRequest.Timeout = timeoutMs;
                using (var response = (HttpWebResponse)webRequest.GetResponse())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                return false;
            }
        }

        private void LoadSettings()
        {
            try
            {
                IMongoCollection<AppSettings> mgCollection = MongoService.database.GetCollection<AppSettings>("a_app_settings");
                // Only the first settings document is used. If the collection is empty, the
                // previous _appSettings, at first the defaults, stays in use.
                _appSettings = mgCollection.AsQueryable().FirstOrDefault() ?? _appSettings;
            }
            catch (Exception ex)
            {
                // On a load error the previous settings stay in use.
                LogError(ex);
                LogHelper.LogError(ex);
            }
        }
        /// <summary>
        /// Replaces the stored document matched by the stored Username with the in-memory settings.
        /// Matching uses the stored name, so a Username changed in memory still overwrites that
        /// same document. Errors go to the file log only.
        /// </summary>
        private void SaveSettings()
        {
            try
            {
                IMongoCollection<AppSettings> mgCollection = MongoService.database.GetCollection<AppSettings>("a_app_settings");
                var first = mgCollection.AsQueryable().FirstOrDefault();
                if (first != null)
                {
                    var upsertModel = new ReplaceOneModel<AppSettings>(
                        Builders<AppSettings>.Filter.Where(x => x.Username == first.Username),
                        _appSettings)
                    {
                        IsUpsert = true
                    };
                    mgCollection.BulkWrite(new[] { upsertModel });
                }
                else
                {
                    // With no stored document, the in-memory values are inserted.
                    _appSettings ??= new AppSettings();
                    mgCollection.InsertOne(_appSettings);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// The chosen date is used from the next incremental pass. A full sync ignores it.
        /// </summary>
        private void syncDateTimePicker_SelectedDateTimeChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<DateTime?> e)
        {
            try
            {
                selectedDate = e.NewValue;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        public void Close() {
            // The sync loop reads this flag and exits before starting another pass. The control is
            // not used again after a logout, so its clear timer stops too.
            IsClosing = true;
            // The token source is not cancelled, so a pass in progress finishes. The loop then
            // ends after its current delay, when it sees the flag.
            clearTimer.Stop();
        }
    }
}
