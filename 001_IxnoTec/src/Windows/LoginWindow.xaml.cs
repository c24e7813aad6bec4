/*
 * Runs the sign-in screen. On creation it starts the Mongo service, loads the single settings
 * document from "a_app_settings", and reads API settings from a JSON file. If no settings document
 * exists, it stores a default one. It fills in the saved username and, when AutoLogin is set,
 * signs in right away. Login points the shared SyncService REST client at the chosen host and
 * calls the API. On success it copies the returned token, flags and version data into the
 * settings, saves them, then offers an update or opens MainWindow.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using IxnoTec.Services;
using IxnoTec.Helpers;
using IxnoTec.Models;
using System.Threading;
using System.Diagnostics;
using RestSharp.Serializers.Json;
using RestSharp;
using Polly;
using JsonDataClass;
using AutoUpdaterDotNET;
using IxnoTec.CustomMessageBox;
using MongoDB.Driver;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Holds the one settings document used by the constructor, Login, the settings dialog and
        /// SaveSettings. It is null until LoadSettings runs, and stays null if the collection is
        /// empty.
        /// </summary>
        AppSettings? _appSettings;
        SettingsManager<ApiSettings> _apiSettingsManager;
        ApiSettings _apiSettings;

        static Mutex? _mutex;

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        private const int SW_SHOWMAXIMIZED = 3;
        /// <summary>
        /// Creates a named mutex and tries to take it without waiting. The result is true only if
        /// this process now owns it.
        /// </summary>
        private static bool IsSingleInstance()
        {
            _mutex = new Mutex(false, "IxnoTec");
            GC.KeepAlive(_mutex);
            try
            {
                return _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException ex)
            {
                LogHelper.LogError(ex.StackTrace);
                App.Current.Dispatcher.Invoke(() => { });
                return _mutex.WaitOne(0, false);
            }
        }

        public LoginWindow()
        {
            InitializeComponent();
            MongoService.InitializeService();
            LoadSettings();

            // An empty collection leaves _appSettings null. SaveSettings then creates and inserts
            // a default object, so the next line has one to read.
            if (_appSettings == null)
            {
                SaveSettings();
            }

            usernameTxtBox.Text = _appSettings.Username;

            if (_appSettings.AutoLogin)
            {
                // Login is async void, so the constructor continues without waiting for the
                // sign-in result.
                Login(_appSettings.Username, _appSettings.Password, _appSettings.ServerHost, _appSettings.ServerPort);
            }
        }

        private void LoginWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_mutex != null)
                App.Current.Dispatcher.Invoke(() => { });
        }

        private void usernameTxtBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                usernameTxtBox.Focus();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void usernameTxtBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // Hides the placeholder text block while the box has text and shows it again when
                // the box is empty.
                if (!string.IsNullOrEmpty(usernameTxtBox.Text))
                {
                    usernameTxtBlock.Visibility = Visibility.Hidden;
                    return;
                }
                usernameTxtBlock.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void passwordTxtBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                passwordTxtBox.Focus();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void passwordTxtBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(passwordTxtBox.Password))
                {
                    passwordTxtBlock.Visibility = Visibility.Hidden;
                    return;
                }
                passwordTxtBlock.Visibility = Visibility.Visible;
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
                App.Current.Shutdown();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private async void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                usernameErrorTxtBlock.Visibility = Visibility.Hidden;
                passowrdErrorTxtBlock.Visibility = Visibility.Hidden;


                // Login runs only when username, password and server host are all present. The
                // checks below still run on their own, so several messages can appear together.
                if (!string.IsNullOrEmpty(usernameTxtBox.Text) && !string.IsNullOrEmpty(passwordTxtBox.Password) && !string.IsNullOrEmpty(_appSettings.ServerHost))
                {
                    Login(usernameTxtBox.Text, passwordTxtBox.Password, _appSettings.ServerHost, _appSettings.ServerPort);
                }

                if (string.IsNullOrEmpty(_appSettings.ServerHost))
                {
                    MaterialMessageBox.ShowError("Please check server settings.", "Settings Error", false);
                }

                if (string.IsNullOrEmpty(passwordTxtBox.Password))
                {
                    passowrdErrorTxtBlock.Visibility = Visibility.Visible;
                }

                if (string.IsNullOrEmpty(usernameTxtBox.Text))
                {
                    usernameErrorTxtBlock.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                MaterialMessageBox.ShowError("An error occurred while trying to login. Please try again later.", "Error", false);
            }
        }

        private async void Login(string username, string password, string host, int port)
        {
            // Port 443 selects https and any other port selects http. The path is always "Api", so
            // host "srv" with port 8080 gives an http address on port 8080 under /Api.
            var options = new RestClientOptions(new Uri(new UriBuilder()
            {
                Host = host,
                Path = "Api",
                Port = port,
                Scheme = port == 443 ? "https" : "http"
            }.ToString()))
            {
                MaxTimeout = -1
            };
            // Replaces the static client, so every later SyncService call goes to this host and
            // port.
            SyncService.RestClient = new RestClient(options);

            SpinnerWindow spinnerWindow = new SpinnerWindow("Please wait...");
            spinnerWindow.Show();

            JsonAuthResponse resp = await SyncService.ApiLogin(username, password);
            spinnerWindow.Close();

            // Saving the credentials with AutoLogin set to true means the next start signs in
            // without input.
            if (resp.Success)
            {
                _appSettings.Username = username;
                _appSettings.Password = password;
                _appSettings.Token = resp.AuthHeader.Token;
                _appSettings.ValidTill = resp.AuthHeader.ValidTill;
                _appSettings.StoreCode = resp.AuthHeader.Warehouse;
                _appSettings.EnableLocalSync = true;
                _appSettings.AutoLogin = true;
                _appSettings.EnableAutoMarkSold = resp.AuthHeader.EnableAutoMarkSold;
                _appSettings.Version = resp.AuthHeader.MWVersion;
                _appSettings.ApiVersion = resp.AuthHeader.ApiVersion;
                _appSettings.UpdateUrl = resp.AuthHeader.MWLink;
                _appSettings.ApiUpdateUrl = resp.AuthHeader.ApiLink;
                _appSettings.ServerHost = host;
                _appSettings.ServerPort = port;
                SaveSettings();

                if(_appSettings.Version != System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", ""))
                {
                    if (MessageBoxResult.OK == MaterialMessageBox.ShowWithCancel("Update", "Update is available. Press OK to download the update", false))
                    {
                        // The app shuts down only when the download starts. If DownloadUpdate
                        // returns false, neither the shutdown nor MainWindow happens here.
                        if (AutoUpdater.DownloadUpdate(new UpdateInfoEventArgs() { DownloadURL = _appSettings.UpdateUrl }))
                        {
                            App.Current.Shutdown();
                        }
                    }
                    else
                    {
                        // The new window is set as the application's main window before this
                        // window closes.
                        MainWindow mainWindow = new MainWindow();
                        Application.Current.MainWindow = mainWindow;
                        Close();
                    }
                }
                else
                {
                    MainWindow mainWindow = new MainWindow();
                    Application.Current.MainWindow = mainWindow;
                    Close();
                }
            }
            else
            {
                MaterialMessageBox.ShowError("Failed to login! Please check username and password.", "Login Error", false);
            }
        }

        private void settingsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dialog gets the current settings. After it closes, its _appSettings field is
                // taken back and saved, whatever the user did.
                ServerSettingsWindows serverSettingsWindows = new ServerSettingsWindows(_appSettings);
                serverSettingsWindows.ShowDialog();
                _appSettings = serverSettingsWindows._appSettings;
                SaveSettings();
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
                // Lets the user drag the window with the left mouse button.
                if (e.ChangedButton == MouseButton.Left)
                    this.DragMove();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void LoadSettings()
        {
            // Takes the first document, or null if none exists. Only one settings record is
            // expected.
            var collection = MongoService.database.GetCollection<AppSettings>("a_app_settings");

            _appSettings = collection.AsQueryable().FirstOrDefault();
            // API settings come from a fixed file path. They are loaded separately from the Mongo
            // settings.
            _apiSettingsManager = new SettingsManager<ApiSettings>(@"C:\inetpub\wwwroot\StandardIMS_API\appsettings.json");
            _apiSettings = _apiSettingsManager.LoadSettings();
        }

        /// <summary>
        /// Writes _appSettings back to the collection. It works on the first document and matches
        /// by that document's stored username, not the current one.
        /// </summary>
        private void SaveSettings()
        {
            var collection = MongoService.database.GetCollection<AppSettings>("a_app_settings");
            var first = collection.AsQueryable().FirstOrDefault();

            if (first != null)
            {
                // Example: the stored document has Username "a" and the user now signs in as "b".
                // The filter still matches "a", and that document is replaced by the settings for
                // "b". Upsert inserts the settings if no document matches.
                var replacementModel = new ReplaceOneModel<AppSettings>(Builders<AppSettings>.Filter.Where(x => x.Username == first.Username), _appSettings)
                {
                    IsUpsert = true
                };
                collection.BulkWrite(new[] { replacementModel });
            }
            else
            {
                // Covers the first run, when LoadSettings found nothing. A default object is
                // created and inserted, so _appSettings is never null after this call.
                _appSettings ??= new AppSettings();
                collection.InsertOne(_appSettings);
            }
        }
    }
}
