/*
 * The picking page's code-behind creates a PickingViewModel, makes it the DataContext and routes
 * button clicks, toggles and page lifetime events into it. Handlers that open a settings window,
 * navigate away or close the page first await StopScanningPallet when IsScanning is true, so no
 * dialog or navigation starts while a scan is running. Loaded refreshes the MQTT and internet
 * state. Unloaded stops only the internet monitor and clears ReaderFilterWindow's temporary
 * settings, leaving MQTT connected. Most async void handlers catch exceptions and report them
 * through ShowError, because no caller awaits them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using IxnoTec.Helpers;
using IxnoTec.ViewModels;
using IxnoTec.Windows;

namespace IxnoTec.Pages
{
    /// <summary>
    /// Interaction logic for PickingPage.xaml
    /// </summary>
    public partial class PickingPage : Page
    {
        /// <summary>
        /// The same instance as DataContext; handlers call it directly rather than casting
        /// DataContext each time.
        /// </summary>
        private PickingViewModel viewModel;
        public PickingPage()
        {
            InitializeComponent();

            // Create and assign ViewModel
            DataContext = viewModel = new PickingViewModel();

            // Refresh icon visibility on Loaded
            Loaded += (s, e) =>
            {
                // This runs on every Loaded event, not only the first one.
                viewModel.RefreshMqttState();
                viewModel.RefreshInternetState();
            };
            Unloaded += PickingPage_Unloaded;

            // Handle request back
            if (this.DataContext is PickingViewModel pickingViewModel)
            {
                // The type check always matches because DataContext was just assigned. The view
                // model can ask to go back without a reference to the page. When the page has no
                // NavigationService, the request is ignored.
                pickingViewModel.RequestNavigateBack += () =>
                {
                    if (this.NavigationService != null)
                    {
                        this.NavigationService.GoBack();
                    }
                };
            }

        }

        private void PickingPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Failures are shown instead of rethrown, so an error here does not escape the
            // Unloaded event.
            try
            {
                // Stop monitors but keep Mqtt connection for background processing
                viewModel.UnsubscribeInternetMonitor();
                // Make sure the static variables are reset.
                ReaderFilterWindow.ClearTemporarySettings();
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void Prefix_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Stop scanning first
            if (viewModel.IsScanning)
            {
                await viewModel.StopScanningPallet();
            }
            var prefixWindow = new PrefixWindowPutaway();
            // ShowDialog blocks until the window closes; Result then tells whether the new
            // prefixes should be applied.
            prefixWindow.ShowDialog();

            if (prefixWindow.Result)
            {
                // Get the ViewModel from the current DataContext
                var viewModel = this.DataContext as PickingViewModel;
                if (viewModel != null)
                {
                    viewModel.PalletPrefixes = prefixWindow.PalletPrefixes;
                    viewModel.RackPrefixes = prefixWindow.RackPrefixes;

                    // Set TagPrefixes based on current ScanningType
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

        private async void Reader_Connection_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stop scanning first
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                }
                var readerWindow = new ReaderFilterWindow();
                readerWindow.ShowDialog();
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void Mqtt_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stop scanning first
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                }
                // If NavigationService is null, the resulting exception is caught and shown like
                // any other failure.
                this.NavigationService.Navigate(new MqttConnectionsPage());
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Stop scanning first
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanningPallet();
                }
                // The scan is stopped before leaving the page.
                this.NavigationService.GoBack();
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void Lock_Pallet_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Unlike the other buttons, this does not check IsScanning first.
                await viewModel.StartScanningPallet();
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private void LaydownToggle_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; an indeterminate (null) state counts as false.
            if (LaydownToggle.IsChecked.GetValueOrDefault())
            {
                viewModel.IsLayDown = true;
            }
            else
            {
                viewModel.IsLayDown = false;
            }

            // The order limit is recomputed from the new IsLayDown before the pallet data reloads.
            viewModel.UpdateOrderLimit();
            viewModel.LoadPalletData(false);
        }

        private void LocalToggle_Click(object sender, RoutedEventArgs e)
        {
            // Both mode toggles go through ToggleMode; true selects local, false selects
            // out-station.
            ToggleMode(true);
        }

        private void OutStationToggle_Click(object sender, RoutedEventArgs e)
        {
            ToggleMode(false);
        }
        private async void Clear_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Clear calls the same ClearAll(true) that every mode switch uses.
                await viewModel.ClearAll(true);
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        private async void Submit_Picking_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                await viewModel.UploadData();
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }

        // Helpers

        private async void ToggleMode(bool isLocal)
        {
            // Sync toggle states
            OutStationToggle.IsChecked = !isLocal;
            // Both toggles are set explicitly so exactly one stays checked. Clicking an already
            // checked toggle would otherwise uncheck it, and this puts it back.
            LocalToggle.IsChecked = isLocal;
            viewModel.IsLocal = isLocal;
            // The order limit follows the new IsLocal value before the data is cleared.
            viewModel.UpdateOrderLimit();

            try
            {
                // Clearing happens on every mode click, even when the same mode is selected again.
                await viewModel.ClearAll(true);
            }
            catch (System.Exception ex)
            {
                ex.ShowError();
            }
        }
    }
}
