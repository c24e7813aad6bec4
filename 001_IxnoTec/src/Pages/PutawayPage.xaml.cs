using IxnoTec.Helpers;
using IxnoTec.ViewModels;
using IxnoTec.ViewModels.Utils;
using IxnoTec.Windows;
using System;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace IxnoTec.Pages
{
    /// <summary>
    /// Interaction logic for PutawayPage.xaml
    /// </summary>
    public partial class PutawayPage : Page
    {
        private PutawayViewModel viewModel;

        public PutawayPage()
        {
            InitializeComponent();
            DataContext = viewModel = new PutawayViewModel();
            // The broker and internet states are refreshed on every Loaded, not once in the
            // constructor, because returning from the MQTT settings page reloads this page and
            // those settings may have changed.
            Loaded += (s, e) => 
            {
                viewModel.RefreshMqttState();
                viewModel.RefreshInternetState();
            };
            Unloaded += PutawayPage_Unloaded;
        }

        /// <summary>
        /// Unloaded runs on any navigation away, including to the MQTT settings page, so the
        /// internet monitor is dropped and the temporary reader filter settings are discarded each
        /// time.
        /// </summary>
        private void PutawayPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                viewModel.UnsubscribeInternetMonitor();
                Windows.ReaderFilterWindow.ClearTemporarySettings();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when prefix settings button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Prefix_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Both scans are stopped because only one IsScanning flag is kept; the pallet or rack
            // scan must be halted before a modal dialog blocks this page.
            if (viewModel.IsScanning)
            {
                await viewModel.StopScanningPallet();
                await viewModel.StopScanningRack();
            }

            PrefixWindowPutaway prefixWindow = new PrefixWindowPutaway();
            prefixWindow.ShowDialog();

            // Prefixes change only when the dialog reports a positive Result; a cancelled dialog
            // leaves every prefix list untouched.
            if (prefixWindow.Result)
            {
                // This local shadows the field and reads DataContext again, so it will be null and
                // skip the update if DataContext has been replaced by something other than a
                // PutawayViewModel.
                PutawayViewModel viewModel = this.DataContext as PutawayViewModel;

                if (viewModel != null)
                {
                    viewModel.PalletPrefixes = prefixWindow.PalletPrefixes;
                    viewModel.RackPrefixes = prefixWindow.RackPrefixes;

                    // Only the list matching the active scan type is copied into TagPrefixes; for
                    // any other ScanningType value, the new prefixes take effect when the next
                    // scan sets its type.
                    if (viewModel.ScanningType == "Pallet")
                    {
                        viewModel.TagPrefixes = viewModel.PalletPrefixes;
                    }
                    else if (viewModel.ScanningType == "Rack")
                    {
                        viewModel.TagPrefixes = viewModel.RackPrefixes;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the event when reader connection button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Reader_Connection_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                    await viewModel.StopScanningRack();
                }

                // The reader filter window is opened with 0 as its argument.
                ReaderFilterWindow window = new ReaderFilterWindow(0);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when MQTT settings button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Mqtt_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                    await viewModel.StopScanningRack();
                }

                MqttConnectionsPage page = new MqttConnectionsPage();
                // Scanning is stopped before navigating away because, unlike the dialogs,
                // navigation leaves the page and raises Unloaded.
                this.NavigationService.Navigate(page);
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when close button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                    await viewModel.StopScanningRack();
                }
                // GoBack runs only after both scans have stopped, so no scan keeps running once
                // this page is left.
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when lock pallet button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Lock_Pallet_Clicked(object sender, MouseButtonEventArgs e)
        {

            try
            {
                // Starting a pallet scan does not stop a rack scan first; this handler leaves that
                // to the view model.
                await viewModel.StartScanningPallet();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when place pallet button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Place_Pallet_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                    await viewModel.GetRackDetails();
            }
            catch(Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when ground_putaway button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on.</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Ground_Putaway_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //Check if pallet is valid
                if (viewModel.PalletSerial != null && viewModel.PalletSerial != "None")
                {
                    await viewModel.GetRackDetailsGroundPutaway();
                }
                else
                {
                    // The pallet scan is stopped before the message dialog so it does not keep
                    // running behind the modal window.
                    await this.viewModel.StopScanningPallet();
                    MessageWindow message = new MessageWindow("Invalid Pallet");
                    message.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles the event when clear button is clicked.
        /// </summary>
        /// <param name="sender">The object that the event is handled on</param>
        /// <param name="e">A MouseButtonEventArgs containing the event data</param>
        private async void Clear_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                    await viewModel.StopScanningRack();
                }

                // The dialog receives the page's view model so it can reset the current putaway
                // directly.
                ClearPutawayWindow window = new ClearPutawayWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }
    }
}
