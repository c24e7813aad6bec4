/*
 * A WPF page runs pallet picking for one docking gate and one order. It builds a view model from
 * that gate and order and makes it the data context, then passes each click to the view model or
 * to a modal window that gets the view model. Clear, submit and unload stop any running scan
 * before they go on. Unload then releases view model resources and clears the reader filter
 * window's temporary settings. Submit checks its rules in a fixed order and goes back only when
 * the view model reports success. Handler exceptions go to ViewHelper.ShowError instead of
 * propagating.
 */
using IxnoTec.Helpers;
using IxnoTec.ViewModels;
using IxnoTec.Windows;
using JsonDataClass.V2;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Pages
{
    /// <summary>
    /// Interaction logic for PalletPickingPage.xaml
    /// </summary>
    public partial class PalletPickingPage : Page
    {
        /// <summary>
        /// The view model created in the constructor. The same instance is assigned to DataContext,
        /// so the handlers that read DataContext as a PalletPickingViewModel reach this object
        /// unless DataContext is replaced.
        /// </summary>
        private PalletPickingViewModel viewModel;

        private int selectedDockingGate;
        public int SelectedDockingGate
        {
            get => selectedDockingGate;
            set
            {
                // Notification is raised only on an actual change, so assigning the same gate
                // number again stays silent.
                if (selectedDockingGate != value)
                {
                    selectedDockingGate = value;
                    OnPropertyChanged(nameof(SelectedDockingGate));
                }
            }
        }

        private JsonOrder selectedPickingOrder;
        public JsonOrder SelectedPickingOrder
        {
            get => selectedPickingOrder;
            set
            {
                // JsonOrder is compared by reference here unless that type overloads the operator,
                // so an equal but separate order object still raises a notification.
                if (selectedPickingOrder != value)
                {
                    selectedPickingOrder = value;
                    OnPropertyChanged(nameof(SelectedPickingOrder));
                }
            }
        }

        /// <summary>
        /// Subscribers receive "SelectedDockingGate" or "SelectedPickingOrder" as the property name
        /// when either value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public PalletPickingPage(int dockingGate, JsonOrder order)
        {
            InitializeComponent();

            // Both values are stored first because the view model below is built from these
            // properties.
            SelectedDockingGate = dockingGate;
            SelectedPickingOrder = order;

            DataContext = viewModel = new PalletPickingViewModel(SelectedDockingGate, SelectedPickingOrder);

            // Refresh MQTT and internet state when page is loaded
            Loaded += (s, e) =>
            {
                viewModel.RefreshMqttState();
                viewModel.RefreshInternetState();
            };

            // Unloaded fires whenever the page leaves the visual tree, for example on going back
            // or navigating to the MQTT settings page, so cleanup runs in those cases too.
            Unloaded += PalletPickingPage_Unloaded;
        }

        /// <summary>
        /// The steps run in order: stop the scan, release resources, then clear the temporary
        /// reader settings. An exception from StopScanning skips both later steps. A cleanup
        /// exception is caught inside CleanupViewModelResources, so the settings are still cleared.
        /// </summary>
        private async void PalletPickingPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }

                await CleanupViewModelResources();
                ReaderFilterWindow.ClearTemporarySettings();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Handles its own exceptions so that a failing cleanup is reported without stopping the
        /// caller's next step.
        /// </summary>
        private async Task CleanupViewModelResources()
        {
            try
            {
                await viewModel.CleanupResources();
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
                // If there is no journal entry to return to, the click does nothing.
                if (NavigationService?.CanGoBack == true)
                {
                    NavigationService.GoBack();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void Mqtt_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Navigates within the same frame, which raises this page's Unloaded handler.
                NavigationService.Navigate(new MqttConnectionsPage());
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Prefix_Settings_Clicked(object sender, MouseButtonEventArgs e)
        {
            var window = new PrefixWindow("palletpicking");
            window.ShowDialog();

            if (window.Result)
            {
                List<string> selectedPrefixes = window.Prefixes;
                // An empty selection shows "All Tags"; a selection of "AB" and "CD" shows "AB,
                // CD". The view model gets both the display text and the list itself.
                string prefixText = selectedPrefixes.Any() ? string.Join(", ", selectedPrefixes) : "All Tags";

                // Update the view model data context
                if (DataContext is PalletPickingViewModel viewModel)
                {
                    // This local shadows the field but refers to the same instance set in the
                    // constructor.
                    viewModel.TagPrefix = prefixText;
                    viewModel.TagPrefixes = selectedPrefixes;
                }
            }
        }

        private async void Start_Scanning_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The button works as a toggle: while scanning, a click only stops the scan and
                // returns.
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                    return;
                }

                await viewModel.StartScanning();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void Clear_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    // The scan is stopped before the clear window gets the view model, so the
                    // collections do not change while the dialog is open.
                    await viewModel.StopScanning();
                }
                var window = new ClearPalletPickingWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void Submit_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // During the cooldown the click is ignored without a message, and a running scan
                // is left running.
                if (viewModel.IsInSubmitCooldown)
                {
                    return;
                }

                // From here the scan is stopped whichever way the checks turn out.
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }

                // Checks run in this order: any scanned items, then no invalid serials, then a
                // detected pallet serial. The first check that fails shows its message and ends
                // the handler.
                if (viewModel.ScannedItems.Any())
                {
                    if (viewModel.InvalidScannedItems.Any())
                    {
                        var messageWindow = new MessageWindow("Please clear invalid serials");
                        messageWindow.ShowDialog();
                        return;
                    }

                    if (string.IsNullOrEmpty(viewModel.PalletSerial))
                    {
                        var messageWindow = new MessageWindow("No pallet detected. Please scan a pallet tag.");
                        messageWindow.ShowDialog();
                        return;
                    }

                    var result = await viewModel.Submit();
                    // On a false result the page stays open with scanning stopped and the items
                    // kept.
                    if (result)
                    {
                        if (NavigationService?.CanGoBack == true)
                        {
                            NavigationService.GoBack();
                        }
                    }
                    return;
                }
                else
                {
                    var messageWindow = new MessageWindow("No scanned items to submit");
                    messageWindow.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void ValidSerials_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Shares the live view model with the dialog, so its changes show on this page.
                var window = new ValidSerialsWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void InvalidSerials_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Like the valid serials window, this dialog works on the same view model
                // instance.
                var window = new InvalidSerialsWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Pending_Orders_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The pending orders window also receives the page's view model.
                var window = new PendingPickingOrderWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Reader_Connection_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the gate number given at construction.
                var window = new ReaderFilterWindow(selectedDockingGate);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Scan_Duration_Clicked(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var window = new ScanDurationWindow();
                window.ShowDialog();

                // Refresh ViewModel's scan duration after window closes
                if (window.Result)
                {
                    if (DataContext is PalletPickingViewModel viewModel)
                    {
                        // The scan duration is reloaded only when the window reports a confirmed
                        // result.
                        viewModel.RefreshScanDuration();
                    }
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }
    }
}
