/*
 * Serves as the gantry menu page, sending the user on to receiving, issuance, picking or
 * palletization screens and showing whether the shared MQTT client is connected. The page is its
 * own binding source. Its IsAdmin and MqttIsConnected properties raise PropertyChanged only when
 * their value actually changes. Connection state comes from the MqttServices singleton: it is read
 * once at construction and again on every Loaded. Change events are received only between Loaded
 * and Unloaded. User settings are read once in the constructor, and only to decide IsAdmin.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using IxnoTec.Windows;
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Pages
{
    public partial class GantryOperationPage : Page, INotifyPropertyChanged
    {
        private SettingsManager<UserSettings> _userSettingsManager;
        private UserSettings _userSettings;
        private readonly MqttServices mqttServices;
        private bool mqttIsConnected;
        private bool isAdmin;

        public GantryOperationPage()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this page, so the setters below must raise
            // PropertyChanged for the view to update.
            DataContext = this;

            mqttServices = MqttServices.Instance;
            _userSettingsManager = new SettingsManager<UserSettings>("UserSettings.json");
            _userSettings = _userSettingsManager.LoadSettings();

            // No handler is attached yet at this point, so this read only seeds the value; the
            // Loaded handler reads it again because the connection may change before the page is
            // shown.
            MqttIsConnected = mqttServices.IsConnected;
            // The shared service holds the page only while it is shown.
            Loaded += (s, e) =>
            {
                MqttIsConnected = mqttServices.IsConnected;
                // The matching removal on Unloaded keeps repeat visits to this page from stacking
                // handlers on the long-lived service.
                mqttServices.ConnectionStateChanged += OnMqttConnectionStateChanged;
            };
            Unloaded += (s, e) => mqttServices.ConnectionStateChanged -= OnMqttConnectionStateChanged;

            // Runs once per page instance, so a username changed in settings later only takes
            // effect on a newly constructed page.
            CheckAdmin();
        }

        public async void CheckAdmin()
        {
            try
            {
                // Compared case-sensitively against one fixed username; if _userSettings is null
                // this throws, the error is shown, and IsAdmin stays false.
                if (_userSettings.Username == "jdoe")
                    IsAdmin = true;
                else
                    IsAdmin = false;
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex.Message);
            }
        }

        private void OnMqttConnectionStateChanged(object sender, bool isConnected)
        {
            // Routed through the setter so bindings hear only real transitions, not repeated
            // reports of the same state.
            MqttIsConnected = isConnected;
        }

        private void Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MqttFilterSettings settings = new MqttFilterSettings();
                // Modal; nothing is read back from the dialog after it closes.
                settings.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Mqtt_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // NavigationService is null when the page is not hosted in a navigation frame or
                // window, and the resulting exception lands in the catch.
                NavigationService.Navigate(new MqttConnectionsPage());
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // GoBack throws when there is no back entry in the journal; the catch shows that
                // error instead of crashing.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Receiving_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Every destination opened from this page gets the same leading argument, 2.
                NavigationService.Navigate(new ReceivingOrderDetailPage(2));
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Issuance_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Issuance and Picking share one page class and differ only in this mode string.
                NavigationService.Navigate(new OrderSelectionPage(2, "Issuance"));
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Palletization_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var selectionWindow = new PalletizationSelectionWindow();
                selectionWindow.ShowDialog();
                // SelectedMode stays null when the dialog closes without a choice, and then no
                // navigation happens; true or false is passed on as isPalletize.
                if (selectionWindow.SelectedMode != null)
                {
                    bool isPalletize = selectionWindow.SelectedMode.Value;
                    NavigationService.Navigate(new PalletPage(2, isPalletize));
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Picking_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                NavigationService.Navigate(new OrderSelectionPage(2, "Picking"));
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Raised only through OnPropertyChanged, which both property setters call.
        /// </summary>
        new public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAdmin
        {
            get => isAdmin;
            set
            {
                // The equality guard means repeated assignments of the same value raise no
                // notification.
                if (isAdmin != value)
                {
                    isAdmin = value;
                    OnPropertyChanged(nameof(IsAdmin));
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers attached, nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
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
    }
}
