/*
 * Connects to RFID readers that the server lists per station, gathers their tag reads into the
 * view model's tag list, and uploads tags that pass the antenna thresholds. Four System.Timers
 * timers drive the work off the UI thread: the one-second post timer hands batches to a chain of
 * BackgroundWorkers through LastQueue and PostQueue, the ten-second connection timer reports
 * reader and antenna status and rebuilds readers that dropped, the five-minute clear timer empties
 * the list, and the auto mark sold timer sends POS updates. _viewModel.TagList is both the data
 * shown and the lock that guards the two queues. Changes to bound collections and controls go
 * through the Dispatcher. RestartService and ReaderModel_DisconnectStatus work as a pair to reload
 * stations once every connected reader has disconnected.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using IxnoTec.ViewModels;
using IxnoTec.Windows;
using JsonDataClass;
using JsonDataClass.Sync;
using JsonDataClass.Pelvilix;
using MongoDB.Driver;
using Polly;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace IxnoTec.UserControls
{
    /// <summary>
    /// Interaction logic for ReaderUserControl.xaml
    /// </summary>
    public partial class ReaderUserControl : UserControl
    {
        /// <summary>
        /// Holds StationList, TagList and View. Besides being data, TagList is the lock object
        /// shared by the post timer, the clear timer and the upload workers.
        /// </summary>
        private ReaderUserControlViewModel _viewModel;
        /// <summary>
        /// Starts with defaults. LoadSettings replaces it whenever a database document is found, so
        /// token, store code and server address always come from the most recent successful read.
        /// </summary>
        private AppSettings _appSettings = new AppSettings();
        /// <summary>
        /// Batches that wait while an upload is running. They are posted in first-in, first-out
        /// order, each by a new worker started when the previous worker finishes.
        /// </summary>
        private Queue<List<TagModel>> PostQueue;
        /// <summary>
        /// The batch being uploaded now. Count 0 means no upload is in flight, and the post timer
        /// uses that to choose between starting a worker and enqueueing.
        /// </summary>
        private List<TagModel> LastQueue;
        private System.Timers.Timer postTimer;
        private System.Timers.Timer connectionTimer;
        private System.Timers.Timer clearTimer;
        private System.Timers.Timer autoMarkSoldTimer;
        /// <summary>
        /// Counts successful DisconnectStatus callbacks since the last reload. It is compared with
        /// totalConnected, which only RestartService sets.
        /// </summary>
        private int disconnectCount;
        private int totalConnected;
        /// <summary>
        /// Used only with Monitor.TryEnter in CheckRfidConnection, so status passes never overlap.
        /// </summary>
        private object isBusy;
        /// <summary>
        /// Lets only one AutoMarkSold pass run at a time. It is checked in the timer handler and
        /// again at the start of the method.
        /// </summary>
        private bool isMarkSoldInProgress;

        public ReaderUserControl()
        {
            isBusy = new object();
            InitializeComponent();
            // The view model is assigned before any timer starts, because every elapsed handler
            // reads _viewModel.
            this.DataContext = _viewModel = new ReaderUserControlViewModel();
            // The intervals are 1000 ms for posting, 10000 ms for connection checks and 300000 ms,
            // five minutes, for clearing.
            postTimer = new System.Timers.Timer(1000);
            postTimer.Elapsed += PostTimer_Elapsed;
            postTimer.AutoReset = true;
            postTimer.Start();
            connectionTimer = new System.Timers.Timer(10000);
            connectionTimer.Elapsed += ConnectionTimer_Elapsed;
            connectionTimer.AutoReset = true;
            clearTimer = new System.Timers.Timer(300000);
            clearTimer.Elapsed += ClearTimer_Elapsed;
            clearTimer.AutoReset = true;
            clearTimer.Start();
            PostQueue = new Queue<List<TagModel>>();
            LastQueue = new List<TagModel>();
            // Settings are read before GetReaders so that the station request has the token and
            // server address. GetReaders also reads them again itself.
            LoadSettings();
            GetReaders();
            // The connection timer starts only after StationList has been filled, so its first
            // pass, ten seconds later, sees the readers.
            connectionTimer.Start();
            // The interval is kept in seconds in UserSettings.json, as AutoMarkSoldTimerWindow
            // writes it; the timer runs when the server enabled auto mark sold at login.
            var userSettingsManager = new SettingsManager<UserSettings>("UserSettings.json");
            var userSettings = userSettingsManager.LoadSettings();
            // A missing file gives null. Defaults are then written so the file exists for the
            // settings window.
            if (userSettings == null)
            {
                userSettings = new UserSettings();
                userSettingsManager.SaveSettings(userSettings);
            }
            // Seconds become milliseconds, so for example 60 gives 60000. System.Timers.Timer
            // throws for an interval of zero or less.
            autoMarkSoldTimer = new System.Timers.Timer(userSettings.AutoMarkSoldIntervalSeconds * 1000);
            autoMarkSoldTimer.Elapsed += AutoMarkSoldTimer_Elapsed;
            autoMarkSoldTimer.AutoReset = true;
            // The flag comes from the settings read by LoadSettings and GetReaders above.
            if (_appSettings.EnableAutoMarkSold)
            {
                autoMarkSoldTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every ten seconds. Any exception from the status pass is
        /// logged here.
        /// </summary>
        private void ConnectionTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                CheckRfidConnection();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void ClearTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            // The lock is held while the UI thread clears the list, so a post timer tick cannot
            // take its snapshot in the middle of a clear.
            lock (_viewModel.TagList)
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        ClearLog();
                    });
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Every second, under the TagList lock, takes a snapshot of the postable tags. With no
        /// upload in flight the snapshot becomes LastQueue and a worker posts it. Otherwise only
        /// tags not already in flight are queued as a new batch. Example: LastQueue holds A and B,
        /// and A, B and C are postable, so [C] is enqueued. On the next tick C is found in
        /// PostQueue and nothing is added.
        /// </summary>
        private void PostTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (_viewModel.TagList)
            {
                try
                {
                    // A worker is created on each tick but runs only when LastQueue was empty.
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(UploadBackgroundWorker_DoWork);
                    var tagList = _viewModel.TagList.Where(x => x.IsPostable).ToList();
                    if (tagList != null && tagList.Count > 0)
                    {
                        if (LastQueue.Count == 0)
                        {
                            LastQueue = tagList;
                            worker.RunWorkerAsync(LastQueue);
                        }
                        else
                        {
                            // Tags already in the running batch or a queued one are left out, so
                            // a slow upload does not post them again.
                            var newTags = tagList.Where(x => x.IsPostable && !LastQueue.Contains(x) && !PostQueue.Any(q => q.Contains(x))).ToList();
                            if (newTags.Count > 0)
                            {
                                PostQueue.Enqueue(newTags);
                            }
                        }
                    }
                    else
                    {
                        Log("No valid tags found to post");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
        }
        /// <summary>
        /// Runs on the UI thread, started from the timer handler through the Dispatcher. It needs
        /// at least one connected reader. It fetches POS details, groups them by PosId and sends
        /// one update per group. Example: two details for POS 1 and one for POS 2 give two updates,
        /// the first with two detail lines. A failed update is logged and the loop goes on to the
        /// next POS.
        /// </summary>
        private async Task AutoMarkSold()
        {
            // The check and the set both come before the first await. On the UI thread, a second
            // call therefore sees true until the finally block runs.
            if (isMarkSoldInProgress)
                return;

            isMarkSoldInProgress = true;
            try
            {
                if (_viewModel.StationList.SelectMany(x => x.ReaderList).Where(r => r.IsConnected).Count() == 0)
                {
                    LogError("No RFID readers connected");
                    return;
                }

                PelvilixJsonGetPOSResp_V2 resp_V2 = await Services.SyncService.GetPosDetails_V2();
                // The pass ends on a null reply, on Success false or when there are no details.
                // The message falls back to fixed text when the reply or its Message is null.
                if (resp_V2 == null || resp_V2.Success == false || !resp_V2.Details.Any())
                {
                    LogError(resp_V2?.Message?.ToString() ?? "Failed to get POS details");
                    return;
                }

                var groupedResult = resp_V2.Details.ToList().GroupBy(x => x.PosId);
                foreach (var posGroup in groupedResult)
                {
                    var posUpdate = new PelvilixJsonPOSUpdate
                    {
                        StoreCode = posGroup.FirstOrDefault().StoreCode,
                        POSId = posGroup.Key,
                        IsReturn = false,
                        RefNo = DateTime.Now.ToString("yyyyMMdd"),
                        SalesDate = DateTime.Now.ToString("yyyyMMdd"),
                        SalesTime = DateTime.Now.ToString("HH:mm:ss"),
                        Details = posGroup.Select(posDetail => new POSUpdateDetails
                        {
                            ItemCode = posDetail.ItemCode,
                            Quantity = posDetail.Quantity,
                            EPC = posDetail.EPC
                        }).ToList()
                    };

                    // Each POS update is awaited before the next one is built, so updates are sent
                    // one at a time.
                    var result = await Services.SyncService.UpdatePOSTransaction(_appSettings.Token, posUpdate);
                    if (result.Success)
                    {
                        Log(result.Message.ToString());
                    }
                    else
                    {
                        LogError(result.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                LogError(ex.ToString());
                LogHelper.LogError(ex);
            }
            finally
            {
                // Runs on every exit, including both early returns and exceptions, so later ticks
                // can start a new pass.
                isMarkSoldInProgress = false;
            }
        }

        /// <summary>
        /// Runs on a worker thread. It reloads settings, probes the fixed local address and posts
        /// the batch synchronously under the store code. On success, the matching live tags are
        /// marked as posted. Under the lock it then clears LastQueue and starts the next queued
        /// batch, so batches are chained one at a time. When the probe fails, LastQueue is cleared
        /// but PostQueue is left as it is. The next tick then posts a fresh snapshot, and queued
        /// batches wait for a later successful upload.
        /// </summary>
        private void UploadBackgroundWorker_DoWork(object? sender, DoWorkEventArgs e)
        {
            List<TagModel> tagList = e.Argument as List<TagModel>;
            LoadSettings();
            if (CheckForInternetConnection(10000, true))
            {
                // The store code comes from the settings loaded at the start of this method.
                var respFromServer = Services.SyncService.PostRfidRaw(_appSettings.StoreCode, tagList);
                if (respFromServer.Success)
                {
                    e.Result = true;
                    foreach (var tag in tagList)
                    {
                        Log("Data Posted: " + tag.EPC);
                        // Matching is by EPC against the live list, on the UI thread that adds to
                        // it. A tag cleared from the list since the snapshot is skipped.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            TagModel? tg = _viewModel.TagList.FirstOrDefault(x => x.EPC == tag.EPC);
                            if (tg != null)
                            {
                                // PostedDate starts the hold period that
                                // UpdateBackgroundWorker_DoWork checks. Setting IsPostable to
                                // false keeps the tag out of later snapshots until that method
                                // sets it again.
                                tg.PostedDate = DateTime.Now;
                                tg.IsPostable = false;
                            }
                        });
                    }
                }
                else
                {
                    // Tags from a failed post keep IsPostable true, so they come back in a
                    // snapshot once LastQueue is cleared below.
                    LogHelper.LogWrite(respFromServer.Message);
                    LogError("Posting Failed!");
                }
                // LastQueue is the same list instance as tagList, so it is cleared only after the
                // loop above. The timer tick reads both queues under the same lock.
                lock (_viewModel.TagList)
                {
                    LastQueue.Clear();

                    if (PostQueue.Count > 0)
                    {
                        // The next batch becomes LastQueue before its worker starts. Once
                        // PostQueue is empty, LastQueue stays empty and the post timer starts the
                        // next chain.
                        LastQueue = PostQueue.Dequeue();
                        BackgroundWorker worker = new BackgroundWorker();
                        worker.DoWork += new DoWorkEventHandler(UploadBackgroundWorker_DoWork);
                        worker.RunWorkerAsync(LastQueue);
                    }
                }
            }
            else
            {
                lock (_viewModel.TagList)
                {
                    LastQueue.Clear();
                }
                LogError("No Connection!");
            }
        }

        /// <summary>
        /// Asks the server for the stations and adds each one whose name is not yet in StationList.
        /// Each station gets a ReaderModel per device, built from the device's antenna configs,
        /// with three handlers attached. Stations already present are skipped, so callers that need
        /// a full reload clear StationList first. It sets panel visibility directly, so it runs on
        /// the UI thread, and the callers on timer threads wrap it in Dispatcher.Invoke. If the
        /// probe fails, the readers panel stays visible and only an error is logged.
        /// </summary>
        private void GetReaders()
        {
            try
            {
                LoadSettings();
                noReadersPanel.Visibility = Visibility.Collapsed;
                readersPanel.Visibility = Visibility.Visible;
                // The probe targets the server host and port from settings, using https only when
                // the port is 443.
                if (CheckForInternetConnection(10000))
                {
                    var stationListResp = Services.SyncService.GetRfidStations(_appSettings.Token);
                    // The no-readers panel is shown only when the request fails or returns no
                    // stations.
                    if (stationListResp.Success && stationListResp.Stations.Count > 0)
                    {
                        noReadersPanel.Visibility = Visibility.Collapsed;
                        readersPanel.Visibility = Visibility.Visible;
                        foreach (var station in stationListResp.Stations)
                        {
                            if (_viewModel.StationList.FirstOrDefault(x => x.StationName == station.StationName) == null)
                            {
                                RfidStationModel rfidStation = new RfidStationModel
                                {
                                    StationId = station.StationId,
                                    StationName = station.StationName,
                                    Description = station.Description,
                                    IsActive = true
                                };
                                foreach (var dv in station.ReaderList)
                                {
                                    List<AntennaModel> antennas = new List<AntennaModel>();
                                    foreach (var ant in dv.Configs)
                                    {
                                        antennas.Add(
                                            new AntennaModel
                                            {
                                                AntennaId = (ushort)ant.AntNo,
                                                Power = ant.Power,
                                                IsEnabled = ant.Enable,
                                                TagCount = ant.SeenCount,
                                                Rssi = (int)ant.RSSI,
                                                Mode = ant.Mode,
                                                HoldSec = ant.TagHoldSecond
                                            });
                                    }
                                    // ReaderName is set from the device model. Tag reads are later
                                    // matched to readers by ReaderName together with Station.
                                    ReaderModel reader = new ReaderModel(dv.IPAddress)
                                    {
                                        ReaderId = dv.ReaderId,
                                        ReaderName = dv.Model,
                                        AntennaList = antennas,
                                        Station = station.StationName
                                    };
                                    reader.TagRead += Reader_TagRead;
                                    reader.DisconnectStatus += ReaderModel_DisconnectStatus;
                                    reader.ConnectStatus += ReaderModel_ConnectStatus;
                                    rfidStation.ReaderList.Add(reader);
                                }

                                _viewModel.StationList.Add(rfidStation);
                            }
                        }
                    }
                    else
                    {
                        noReadersPanel.Visibility = Visibility.Visible;
                        readersPanel.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    LogError("No Connection!");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Each successful disconnect adds one to the count. When the count reaches totalConnected,
        /// the UI thread clears the stations, reloads them and resets the count. Example:
        /// RestartService finds three connected readers, and the third true callback triggers the
        /// reload. Before RestartService sets totalConnected it is 0, and the incremented count
        /// never equals it.
        /// </summary>
        private void ReaderModel_DisconnectStatus(bool success)
        {
            try
            {
                if (success == true)
                {
                    disconnectCount++;
                    if (disconnectCount == totalConnected)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _viewModel.StationList.Clear();
                            GetReaders();
                            disconnectCount = 0;
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Only a reader that already reports IsConnected and whose ReaderName equals model is
        /// matched. The tree view is then refreshed so its items show the current state.
        /// </summary>
        private void ReaderModel_ConnectStatus(string model)
        {
            try
            {
                if (!string.IsNullOrEmpty(model))
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var selectedReader = _viewModel.StationList.SelectMany(x => x.ReaderList).FirstOrDefault(r => r.ReaderName == model && r.IsConnected);
                        if (selectedReader != null)
                        {
                            selectedReader.IsConnected = true;
                            var stationModel = _viewModel.StationList.FirstOrDefault(x => x.StationName == selectedReader.Station);
                            if (stationModel != null)
                            {
                                this.ReaderTreeView.Items.Refresh();
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// A tag event may be raised off the UI thread. Each array goes to its own worker, which
        /// passes the tags one by one to the UI thread.
        /// </summary>
        private void Reader_TagRead(TagModel[] tags)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(UpdateBackgroundWorker_DoWork);
            worker.RunWorkerAsync(tags);
        }

        /// <summary>
        /// For each tag, finds the antenna it was read on, applies the antenna's EPC pattern, and
        /// then adds the tag or merges it into the one already listed. An empty pattern accepts
        /// every EPC. A leading '*' means a suffix match, and any other pattern that contains '*'
        /// means a prefix match, in both cases after all asterisks are removed. A pattern with no
        /// '*' must equal the EPC exactly. Example: "*00FF" accepts EPCs ending in 00FF, and "A*B"
        /// becomes the prefix "AB".
        /// </summary>
        private void UpdateBackgroundWorker_DoWork(object? sender, DoWorkEventArgs workEventArgs)
        {
            TagModel[] tags = workEventArgs.Argument as TagModel[];
            for (int i = 0; i < tags.Length; i++)
            {
                TagModel tag = tags[i];
                Application.Current.Dispatcher.Invoke(() =>
                {
                    // The reader is found by ReaderName and Station and the antenna by AntennaId. A
                    // read with no matching reader or antenna is ignored.
                    var antenna = _viewModel.StationList.SelectMany(x => x.ReaderList).FirstOrDefault(x => x.ReaderName == tag.READER && x.Station == tag.STATION)?.AntennaList.FirstOrDefault(x => x.AntennaId == tag.ANTENNA);
                    if (antenna != null)
                    {
                        var isValid = true;
                        if (!string.IsNullOrEmpty(antenna.EpcPattern))
                        {
                            if (antenna.EpcPattern.Contains('*'))
                            {
                                if (antenna.EpcPattern[0] == '*')
                                {
                                    isValid = tag.EPC.EndsWith(antenna.EpcPattern.Replace("*", string.Empty));
                                }
                                else
                                {
                                    isValid = tag.EPC.StartsWith(antenna.EpcPattern.Replace("*", string.Empty));
                                }
                            }
                            else
                            {
                                isValid = tag.EPC.Equals(antenna.EpcPattern);
                            }
                        }
                        if (isValid)
                        {
                            var existTag = _viewModel.TagList.FirstOrDefault(x => x.EPC == tag.EPC);
                            if (existTag == null)
                            {
                                // A new tag is listed even when it falls short of the thresholds,
                                // but only becomes postable when both RSSI and COUNT reach them.
                                // Example: with Rssi -70 and TagCount 3, a first read at RSSI -65
                                // with COUNT 1 is not postable. A later read with COUNT 2 brings
                                // the total to 3 and makes it postable.
                                if (tag.RSSI >= antenna.Rssi && tag.COUNT >= antenna.TagCount)
                                {
                                    tag.IsPostable = true;
                                }
                                _viewModel.TagList.Add(tag);
                            }
                            else
                            {
                                // RSSI takes the latest value while COUNT adds up across reads.
                                // READER is updated but STATION is not.
                                existTag.RSSI = tag.RSSI;
                                existTag.COUNT = existTag.COUNT + tag.COUNT;
                                existTag.READER = tag.READER;
                                existTag.SeenTime = tag.SeenTime;

                                // A tag that was never posted needs only the thresholds.
                                if (!existTag.PostedDate.HasValue)
                                {
                                    if (existTag.RSSI >= antenna.Rssi && existTag.COUNT >= antenna.TagCount)
                                    {
                                        existTag.IsPostable = true;
                                    }
                                }
                                else
                                {
                                    // A tag that was posted before must also have been seen at
                                    // least HoldSec seconds after PostedDate. Example: with
                                    // HoldSec 30, a read 20 s after the post leaves it unpostable,
                                    // and a read 35 s after makes it postable again.
                                    if (existTag.RSSI >= antenna.Rssi && existTag.COUNT >= antenna.TagCount)
                                    {
                                        var totalSecond = existTag.SeenTime.Subtract(existTag.PostedDate.Value).TotalSeconds;
                                        if (totalSecond >= antenna.HoldSec)
                                        {
                                            existTag.IsPostable = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Opens the antenna dialog for the clicked reader. With ApplyGroup, the dialog's antenna
        /// list goes to every reader in the same station. Otherwise only the clicked reader is
        /// stopped, updated and restarted. In both cases the tag list and the log are then emptied.
        /// </summary>
        private void antennaMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    var selectedReader = menu.DataContext as ReaderModel;

                    if (selectedReader != null)
                    {
                        AntennaSettingsWindow asw = new AntennaSettingsWindow(selectedReader.AntennaList, selectedReader.ReaderName);
                        asw.ShowDialog();
                        if (asw.ApplyGroup)
                        {
                            RfidStationModel? station = _viewModel.StationList.FirstOrDefault(x => x.StationName == selectedReader.Station);
                            if (station != null)
                            {
                                //first task: stop all reader
                                foreach (var reader in station.ReaderList)
                                {
                                    reader.StopRfidReading();
                                }
                                //then set antenna for all reader
                                foreach (var reader in station.ReaderList)
                                {
                                    reader.AntennaList = asw.TransmitData;
                                }
                                //then start reading
                                foreach (var reader in station.ReaderList)
                                {
                                    reader.StartRfidReading();
                                }
                            }
                        }
                        else
                        {
                            selectedReader.StopRfidReading();
                            selectedReader.AntennaList = asw.TransmitData;
                            selectedReader.StartRfidReading();
                        }
                        ClearLog();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Opens the reader settings dialog modally for the ReaderModel bound to the clicked menu
        /// item.
        /// </summary>
        private void readerMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menu = sender as MenuItem;
                if (menu != null)
                {
                    var selectedReader = menu.DataContext as ReaderModel;

                    if (selectedReader != null)
                    {
                        ReaderSettingsWindow rsw = new ReaderSettingsWindow(selectedReader);
                        rsw.ShowDialog();
                        selectedReader = rsw.rfidReader;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Takes the first document of a_app_settings. If the read fails or finds none, the previous
        /// _appSettings, at first the defaults, stays in use.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                var appSettingCollect = MongoService.database.GetCollection<AppSettings>("a_app_settings");
                _appSettings = appSettingCollect.AsQueryable().FirstOrDefault() ?? _appSettings;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private Boolean CheckForInternetConnection(int timeoutMs = 10000, bool isRfid = false)
        {
            try
            {
                UriBuilder uriBuilder = new UriBuilder();
                if (isRfid)
                {
                    uriBuilder.Host = "localhost";
                    uriBuilder.Port = 8888;
                    uriBuilder.Scheme = "http";
                }
                else
                {
                    uriBuilder.Host = _appSettings.ServerHost;
                    uriBuilder.Port = _appSettings.ServerPort;
                    uriBuilder.Scheme = _appSettings.ServerPort == 443 ? "https" : "http";
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uriBuilder.ToString());
                request.KeepAlive = false;
                request.Timeout = timeoutMs;
                // The response is disposed at once, because only reachability matters.
                using (var response = (HttpWebResponse)request.GetResponse())
                    return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            return false;
        }

        /// <summary>
        /// Runs every ten seconds. A timer tick that finds a pass still inside the retry policy
        /// holding isBusy skips its turn instead of waiting.
        /// </summary>
        private void CheckRfidConnection()
        {
            // TryEnter with no timeout returns at once, so an overlapping tick does nothing.
            if (Monitor.TryEnter(isBusy))
            {
                try
                {
                    LoadSettings();
                    // This is a deferred query. It is enumerated again after the status post, so
                    // the disconnect list reflects StationList at that later time.
                    var allReaders = _viewModel.StationList.SelectMany(x => x.ReaderList);
                    var postData = new RfidReaderStatusPost();
                    foreach (var reader in allReaders)
                    {
                        List<RfidAntennaStatus> antennaStatus = new List<RfidAntennaStatus>();
                        if (reader.IsConnected)
                        {
                            // CheckAntennaStatus runs before the list is built, so each antenna's
                            // IsConnected is current when it is copied.
                            reader.CheckAntennaStatus();
                            antennaStatus = reader.AntennaList.Select(x => new RfidAntennaStatus
                            {
                                AntNo = x.AntennaId,
                                IsOnline = x.IsConnected
                            }).ToList();
                        }
                        else
                        {
                            // A disconnected reader reports all of its antennas offline.
                            antennaStatus = reader.AntennaList.Select(x => new RfidAntennaStatus
                            {
                                AntNo = x.AntennaId,
                                IsOnline = false
                            }).ToList();
                        }
                        postData.Readers.Add(
                            new RfidReaderStatus
                            {
                                ReaderId = reader.ReaderId,
                                IsOnline = reader.IsConnected,
                                Antennas = antennaStatus
                            });
                    }

                    postData.SyncDate = DateTime.Now;
                    postData.CloudSyncDate = DateTime.Now;

                    // Retries when the reply has Success false or when HttpRequestException is
                    // thrown. It makes up to 5 retries with 3 s waits, which is six calls and 15 s
                    // of waiting, longer than the 10 s timer interval. An unsuccessful final reply
                    // is returned and logged below. An exception on the final call goes to the
                    // catch block.
                    var result = Policy.HandleResult<JsonPostingResponse>(r => !r.Success)
                        .Or<HttpRequestException>()
                        .WaitAndRetry(5, _ => TimeSpan.FromSeconds(3))
                        .Execute(() => Services.SyncService.UpdateRFIDReaderStatus(postData, _appSettings.Token));

                    if (!result.Success)
                    {
                        LogHelper.LogWrite("Reader status sync failed. Error: " + result.Message);
                    }

                    //disconnect and reconnect when connection lost
                    var readerDisconnect = allReaders.Where(r => r.IsConnected == false).ToList();
                    if (readerDisconnect.Count() > 0)
                    {
                        foreach (var device in readerDisconnect)
                        {
                            RfidStationModel? station = _viewModel.StationList.FirstOrDefault(x => x.StationName == device.Station);
                            if (station != null)
                            {
                                // Each dropped reader is replaced on the UI thread by a new
                                // ReaderModel with the same IP address, id, name, antennas and
                                // station, and with the three handlers attached.
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    station.ReaderList.Remove(device);

                                    ReaderModel readerModel = new ReaderModel(device.IPAddress)
                                    {
                                        ReaderId = device.ReaderId,
                                        ReaderName = device.ReaderName,
                                        AntennaList = device.AntennaList,
                                        Station = device.Station
                                    };
                                    readerModel.TagRead += Reader_TagRead;
                                    readerModel.DisconnectStatus += ReaderModel_DisconnectStatus;
                                    readerModel.ConnectStatus += ReaderModel_ConnectStatus;

                                    station.ReaderList.Add(readerModel);

                                    // Sorts numerically, so names "10", "2", "1" give the order 1,
                                    // 2, 10. A name that is not an integer makes int.Parse throw.
                                    // The exception comes back through Dispatcher.Invoke to the
                                    // catch below, and the remaining readers are not rebuilt in
                                    // this pass.
                                    station.ReaderList = station.ReaderList.OrderBy(x => int.Parse(x.ReaderName)).ToList();
                                });                               
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
                finally
                {
                    // The finally block sits inside the TryEnter branch, so Exit only runs when
                    // the lock was taken.
                    Monitor.Exit(isBusy);
                }
            }
        }

        /// <summary>
        /// The connection timer stops first so a reconnect pass does not create new readers while
        /// these are being disconnected. The post, clear and auto mark sold timers stop with it, as
        /// the control is not used again after a logout.
        /// </summary>
        public void Close()
        {
            try
            {
                connectionTimer.Stop();
                postTimer.Stop();
                clearTimer.Stop();
                autoMarkSoldTimer.Stop();
                var readers = _viewModel.StationList.SelectMany(x => x.ReaderList).ToList();
                foreach (var reader in readers)
                {
                    if (reader.IsConnected)
                    {
                        reader.ForceDisconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Selecting a station filters the view by STATION, and selecting a reader filters by
        /// READER and STATION. Any other selected item keeps the current filter.
        /// </summary>
        private void ReaderTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                var treeView = sender as TreeView;
                if (treeView != null)
                {
                    var station = treeView.SelectedItem as RfidStationModel;
                    if (station != null)
                    {
                        _viewModel.View.Filter = new Predicate<object>(o => ((TagModel)o).STATION == station.StationName);
                    }
                    else
                    {
                        var reader = treeView.SelectedItem as ReaderModel;
                        if (reader != null)
                        {
                            _viewModel.View.Filter = new Predicate<object>(o => ((TagModel)o).READER == reader.ReaderName && ((TagModel)o).STATION == reader.Station);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void clearBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ClearLog();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }       

        /// <summary>
        /// Can be called from any thread, since it goes through the Dispatcher itself. Emptying
        /// TagList also drops every PostedDate, so a tag seen again afterwards is treated as new,
        /// with no hold period.
        /// </summary>
        private void ClearLog()
        {
            try
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _viewModel.TagList.Clear();
                    logViewer.Clear();
                });
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// With stations present and some readers connected, it records how many are connected and
        /// force-disconnects them. The reload then waits until ReaderModel_DisconnectStatus has
        /// counted that many callbacks. With no stations, or none connected, it clears and reloads
        /// at once on the UI thread.
        /// </summary>
        public void RestartService()
        {
            try
            {
                ClearLog();

                if (_viewModel.StationList.Count > 0)
                {
                    totalConnected = _viewModel.StationList.SelectMany(x => x.ReaderList).Where(r => r.IsConnected).Count();
                    if(totalConnected==0)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            _viewModel.StationList.Clear();
                            GetReaders();
                        });
                    }
                    else
                    {
                        var readers = _viewModel.StationList.SelectMany(x => x.ReaderList).ToList();
                        foreach (var reader in readers)
                        {
                            if (reader.IsConnected)
                            {
                                // TagRead is detached first, so reads that arrive during the
                                // disconnect are not added to the cleared list. DisconnectStatus
                                // stays attached, because the reload depends on it.
                                reader.TagRead -= Reader_TagRead;
                                reader.ForceDisconnect();
                            }
                        }
                    }                   
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        _viewModel.StationList.Clear();
                        GetReaders();
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void Log(String log)
        {
            logViewer.WriteLine(log, StringStyleEnum.normal);
        }

        private void LogError(Exception ex)
        {
            // Writes the whole exception text, including the stack trace, in the error style.
            logViewer.WriteLine(ex.ToString(), StringStyleEnum.errorText);
        }

        private void LogError(String err)
        {
            logViewer.WriteLine(err, StringStyleEnum.errorText);
        }

        private void StackPanel_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            _viewModel.TextColor = "#FFFFFF";
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
        }
               
        /// <summary>
        /// The window receives the running auto mark sold timer itself rather than a value.
        /// </summary>
        private void timerSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AutoMarkSoldTimerWindow autoMarksold = new AutoMarkSoldTimerWindow(this.autoMarkSoldTimer);
                autoMarksold.ShowDialog();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        /// <summary>
        /// Runs on a timer thread. Dispatcher.Invoke&lt;Task&gt; runs the async lambda on the UI
        /// thread and returns its Task when the lambda reaches its first await, not when
        /// AutoMarkSold finishes. Overlap with later ticks is prevented by isMarkSoldInProgress,
        /// which is set on the UI thread.
        /// </summary>
        private void AutoMarkSoldTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if(!isMarkSoldInProgress)
                {
                    this.Dispatcher.Invoke<Task>(async () =>
                    {
                        await AutoMarkSold();
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private delegate bool StateChecker();

    }
}
