/*
 * Hosts the main shell. It loads app settings from a MongoDB collection and API settings from a
 * JSON file, builds the view model from them, and swaps its content area between the sync, reader
 * and alarm controls. Closing only hides the window, and a tray icon brings it back on
 * double-click. The update button asks a service for the API version and compares it with the
 * installed one; if they differ, it downloads a zip, stops the IIS application pool, backs up and
 * replaces the site folder, then restarts the pool. Settings edits and logout go through
 * LoadSettings and SaveSettings, which share the _appSettings field, and most handlers log
 * exceptions instead of rethrowing them.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using IxnoTec.UserControls;
using IxnoTec.ViewModels;
using H.NotifyIcon;
using Microsoft.Web.Administration;
using MongoDB.Driver;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxnoTec.CustomMessageBox;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel;
        /// <summary>
        /// Starts as defaults, so the constructor can read EnableLocalSync even when no document is
        /// stored. LoadSettings and syncSettings_Click later replace the whole object, which does
        /// not change the reference already handed to the view model.
        /// </summary>
        private AppSettings? _appSettings = new AppSettings();
        private SettingsManager<ApiSettings> _apiSettingsManager;
        /// <summary>
        /// Stays null if LoadSettings throws before the JSON file is read, and updateBtn_Click
        /// treats null as an available update.
        /// </summary>
        private ApiSettings _apiSettings;
        TaskbarIcon tb;


        public MainWindow()
        {
            InitializeComponent();
            // Must run before the view model is built, so the view model receives the stored
            // settings rather than the defaults.
            LoadSettings();
            _viewModel = new MainViewModel(_appSettings);
            DataContext = _viewModel;
            _viewModel.AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".","");
            // With local sync on, the sync page opens first and its button is shown; otherwise the
            // reader page opens and the sync button is hidden.
            if (_appSettings.EnableLocalSync)
            {
                syncBtn.Visibility = Visibility.Visible;
                mainContent.Content = _viewModel.SyncUserControl;
            }
            else
            {
                syncBtn.Visibility = Visibility.Collapsed;
                mainContent.Content = _viewModel.ReaderUserControl;
            }

            // The icon is defined as a resource rather than in the window tree, and its
            // double-click handler is what makes the window reappear after closeBtn_Click hides
            // it.
            tb = (TaskbarIcon)FindResource("AppNotifyIcon");
            tb.TrayMouseDoubleClick += Tb_TrayMouseDoubleClick;
           
            tb.Visibility = Visibility.Visible;
            // A TaskbarIcon kept in resources is not in any visual tree, so it is created here.
            tb.ForceCreate(false);
        }

        private void Tb_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Show();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void syncBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainContent.Content = _viewModel.SyncUserControl;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void rfidBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainContent.Content = _viewModel.ReaderUserControl;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        private void syncSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SyncSettingsWindow settingsWindow = new SyncSettingsWindow(_appSettings);
                settingsWindow.ShowDialog();
                // The dialog's settings are taken and saved however the dialog was closed, with no
                // check for cancel.
                _appSettings = settingsWindow._syncSettings;
                SaveSettings();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void restartMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _viewModel.ReaderUserControl.RestartService();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void logoutBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var result = MaterialMessageBox.ShowWithCancel("Logout", "Are you sure want to logout?", false);
                if (result == MessageBoxResult.OK)
                {
                    // Reloading first drops any unsaved in-memory changes, so only AutoLogin
                    // differs from the stored document.
                    LoadSettings();
                    _appSettings.AutoLogin = false;
                    SaveSettings();
                    _viewModel.ReaderUserControl.Close();
                    _viewModel.SyncUserControl.Close();
                    // Unhooked so that the tray icon can no longer reopen this window once it is
                    // closed.
                    tb.TrayMouseDoubleClick -= Tb_TrayMouseDoubleClick;
                    var loginWindow = new LoginWindow();
                    // The login window becomes the application's main window before this one
                    // closes, so closing this window no longer closes the main window.
                    Application.Current.MainWindow = loginWindow;
                    loginWindow.Show();
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hidden, not closed: the app keeps running, and a tray double-click calls Show to
                // restore it.
                this.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void windowsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    WindowState = WindowState.Normal;
                    windowsBtn.Style = (Style)Application.Current.Resources["MaximizeImageButton"];
                }
                else
                {
                    WindowState = WindowState.Maximized;
                    windowsBtn.Style = (Style)Application.Current.Resources["MinimizeImageButton"];
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        
        private async void updateBtn_Click(object sender, RoutedEventArgs e)
        {
            SpinnerWindow? spinnerWindow = null;
            try
            {
                spinnerWindow = new SpinnerWindow("Please wait...");
                spinnerWindow.Show();
                // The first spinner covers only the version request and is closed before any
                // prompt appears.
                var apiResponse = await SyncService.GetVersion(_appSettings.Token);
                spinnerWindow.Close();
                // If the request fails or the versions match, the method ends without any message.
                if (apiResponse.Success == true)
                {
                    // The installed version is compared without dots, so 2.1.0 matches an API
                    // version of 210. Any other value, or API settings that failed to load, offers
                    // the update.
                    if (_apiSettings == null || apiResponse.ApiVersion != _apiSettings.Version.Replace(".", ""))
                    {
                        var result = MaterialMessageBox.ShowWithCancel("Update","Update is available. Press OK to download the update", false);
                        if (result == MessageBoxResult.OK)
                        {
                            spinnerWindow = new SpinnerWindow("Downloading...");
                            spinnerWindow.Show();

                            // InstallUpdate reads the zip from this same path, so the two paths
                            // must stay equal.
                            var tempFilePath = @"C:\Temp\update.zip";
                            using (var client = new HttpClient())
                            {
                                await HttpClientUtils.DownloadFileTaskAsync(client, new Uri(apiResponse.ApiUrl), tempFilePath);
                            }

                            // Runs on the UI thread after the download finishes and shows its own
                            // error box on failure, so the spinner below still closes.
                            InstallUpdate();

                            spinnerWindow.Close();
                        }
                        
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                // Closes whichever spinner is open at the moment, either the version one or the
                // download one.
                if (spinnerWindow?.IsVisible == true)
                {
                    spinnerWindow.Close();
                }
            }
        }
        private void InstallUpdate()
        {
            string zipFilePath = @"C:\Temp\update.zip";
            string extractPath = @"C:\inetpub\wwwroot\StandardIMS_API";
            string backupFolderPath = @"C:\inetpub\wwwroot\Backup_" + DateTime.Now.ToString("yyyyMMdd");
            try
            {
                // The pool is stopped first, so the site's files are released before they are
                // copied and deleted.
                StopAppPool();

                if (Directory.Exists(extractPath))
                {
                    // The backup folder is named by the current day, so updates on the same day
                    // share one backup folder.
                    DirectoryUtils.Copy(extractPath, backupFolderPath);
                    // The old folder is removed because ExtractToDirectory without overwrite
                    // throws on files that already exist.
                    Directory.Delete(extractPath, true);
                }
                else
                {
                    Directory.CreateDirectory(extractPath);
                }

                ZipFile.ExtractToDirectory(zipFilePath, extractPath);

                // The zip is deleted only after a successful extract; on failure it stays in
                // place.
                File.Delete(zipFilePath);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                // A failed update puts the backed-up site back, so the old API runs again.
                if (Directory.Exists(backupFolderPath))
                {
                    DirectoryUtils.Copy(backupFolderPath, extractPath);
                }
                MaterialMessageBox.ShowError("Failed to install the update. Please try again later.", "Update Error", false);
            }
            finally
            {
                // The pool is restarted whether the install succeeded, failed or was rolled back.
                StartAppPool();
            }
        }
        public void StopAppPool()
        {
            try
            {
                using (var serverManager = new ServerManager())
                {
                    ApplicationPool appPool = serverManager.ApplicationPools["StandardIMS_API"];
                    // The indexer gives null when no pool has this name, and then nothing is
                    // stopped. The 30-second wait's timeout result is ignored, so the install goes
                    // on even if the pool is still stopping.
                    if (appPool != null && appPool.State != ObjectState.Stopped)
                    {
                        appPool.Stop();
                        // Stop can return while the pool is still stopping and holding the site's files.
                        SpinWait.SpinUntil(() => appPool.State == ObjectState.Stopped, TimeSpan.FromSeconds(30));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here, so InstallUpdate keeps copying files even
                // when the pool did not stop.
                LogHelper.LogError(ex);
            }
        }

        public void StartAppPool()
        {
            try
            {
                using (var serverManager = new ServerManager())
                {
                    ApplicationPool appPool = serverManager.ApplicationPools["StandardIMS_API"];
                    // Only a pool that is not already started gets started; as in StopAppPool,
                    // failures are only logged.
                    if (appPool != null && appPool.State != ObjectState.Started)
                    {
                        appPool.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.WindowState == WindowState.Maximized)
                {
                    this.WindowState = WindowState.Normal;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        private void alarmBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mainContent.Content = _viewModel.AlarmUserControl;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void alarmSettings_Click(object sender, RoutedEventArgs e)
        {

        }

        private void LoadSettings()
        {
            try
            {
                var collection = MongoService.database.GetCollection<AppSettings>("a_app_settings");
                // With no stored document the previous settings, at first the defaults, stay.
                _appSettings = collection.AsQueryable().FirstOrDefault() ?? _appSettings;
                // This file lies inside the folder that InstallUpdate replaces, so after an update
                // and a reload, Version reflects the installed API.
                _apiSettingsManager = new SettingsManager<ApiSettings>(@"C:\inetpub\wwwroot\StandardIMS_API\appsettings.json");
                _apiSettings = _apiSettingsManager.LoadSettings();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        private void SaveSettings()
        {
            try
            {
                var collection = MongoService.database.GetCollection<AppSettings>("a_app_settings");
                // Settings are treated as a single document: the first one found decides which
                // Username the filter matches.
                var first = collection.AsQueryable().FirstOrDefault();
                if (first != null)
                {
                    var filter = Builders<AppSettings>.Filter.Where(x => x.Username == first.Username);
                    // The matching document is replaced with the in-memory settings, and IsUpsert
                    // inserts them if nothing matches.
                    var upsert = new ReplaceOneModel<AppSettings>(filter, _appSettings) { IsUpsert = true };
                    collection.BulkWrite(new[] { upsert });
                }
                else
                {
                    // _appSettings is nullable, so defaults are inserted when it is null.
                    _appSettings ??= new AppSettings();
                    collection.InsertOne(_appSettings);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
