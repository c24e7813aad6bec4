/*
 * Code-behind for the receiving order detail page of one docking gate. It creates a
 * ReceivingOrderDetailViewModel for that gate, uses it as the DataContext, and turns clicks into
 * view model calls or modal dialogs. Most actions that change data or open clear/submit dialogs
 * stop an active scan first. Loaded and Unloaded attach and detach the view model listener as the
 * page is shown and hidden. Unloading also stops scanning, releases view model resources and
 * clears temporary reader filter settings.
 */
using System.Linq;
using System.ComponentModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IxnoTec.Helpers;
using IxnoTec.ViewModels;
using IxnoTec.Windows;

namespace IxnoTec.Pages
{
    public partial class ReceivingOrderDetailPage : Page
    {
        private ReceivingOrderDetailViewModel viewModel;
        int selectedDockingGate;
        /// <summary>
        /// Raises PropertyChanged only when the gate number actually changes. The view model gets
        /// the value once in the constructor, so later changes here do not reach it.
        /// </summary>
        public int SelectedDockingGate
        {
            get => selectedDockingGate;
            set
            {
                if (selectedDockingGate != value)
                {
                    selectedDockingGate = value;
                    OnPropertyChanged(nameof(SelectedDockingGate));
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ReceivingOrderDetailPage(int dockingGate)
        {
            InitializeComponent();
            // The gate is set before the view model is built because the view model constructor
            // reads SelectedDockingGate.
            this.SelectedDockingGate = dockingGate;

            // Create ViewModel and assign it to DataContext
            viewModel = new ReceivingOrderDetailViewModel(SelectedDockingGate);
            DataContext = viewModel;

            // Loaded can fire again when the page is shown again, so the connection states are
            // refreshed and the handler the unload removed is attached every time.
            this.Loaded += (s, e) =>
            {
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                viewModel.RefreshMqttState();
                viewModel.RefreshInternetState();
            };

            this.Unloaded += ReceivingOrderDetailPage_Unloaded;
        }

        /// <summary>
        /// Goes back once the view model reports NoItems as true. A change to NoItems that leaves
        /// it false is ignored.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {              
            if (e.PropertyName == nameof(viewModel.NoItems) && viewModel.NoItems)
            {                    
                // Navigation is queued on the dispatcher instead of run inside the property-change
                // notification. NavigationService may be null when the page is not hosted in a
                // navigation container.
                Application.Current.Dispatcher.InvokeAsync(() =>
                {                        
                    this.NavigationService?.GoBack();
                });
            }
        }             

        /// <summary>
        /// Order matters: the listener is detached first so NoItems changes during cleanup cannot
        /// trigger navigation, and an active scan is stopped before resources are released. This is
        /// an async void event handler, so any exception is shown here rather than propagated.
        /// </summary>
        private async void ReceivingOrderDetailPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                viewModel.PropertyChanged -= ViewModel_PropertyChanged;
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }
                // CleanupViewModelResources catches its own exceptions, so a cleanup failure is
                // reported and ClearTemporarySettings still runs afterwards.
                await CleanupViewModelResources();
                ReaderFilterWindow.ClearTemporarySettings();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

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

        private void Close_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                NavigationService.GoBack();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void Mqtt_Settings_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                NavigationService.Navigate(new MqttConnectionsPage());
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Runs the modal prefix picker and applies the choice only when the window reports a
        /// positive Result. An empty selection is shown as "All Tags". For example, prefixes AB and
        /// CD are shown as "AB, CD".
        /// </summary>
        private void Prefix_Settings_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var window = new PrefixWindow(scannerType: "receiving");
            window.ShowDialog();

            if (window.Result)
            {
                var selectedPrefixes = window.Prefixes;
                var displayText = selectedPrefixes.Any() ? string.Join(", ", selectedPrefixes) : "All Tags";

                if (this.DataContext is ReceivingOrderDetailViewModel viewModel)
                {
                    // Both the display text and the prefix list are assigned, so the label and the
                    // list stay in step.
                    viewModel.TagPrefix = displayText;
                    viewModel.TagPrefixes = selectedPrefixes;
                }
            }
        }

        /// <summary>
        /// Acts as a toggle. When a scan is running, one click stops it and returns without
        /// starting a new one.
        /// </summary>
        private async void Start_Scanning_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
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

        /// <summary>
        /// Stops scanning before the clear dialog opens, so the dialog works on a list that is no
        /// longer changing.
        /// </summary>
        private async void Clear_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }
                ClearReceivingWindow window = new ClearReceivingWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// Stops any running scan and then clears everything through ClearAll, with no confirmation
        /// dialog.
        /// </summary>
        private async void Refresh_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }
                await viewModel.ClearAll();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        /// <summary>
        /// While the submit cooldown is active, the click is ignored entirely and a running scan
        /// keeps going. Otherwise scanning stops before the checks.
        /// </summary>
        private async void Submit_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsInSubmitCooldown)
                    return;
                if (viewModel.IsScanning)
                {
                    await viewModel.StopScanning();
                }
                if (viewModel.ScannedItems.Any())
                {
                    // Submit goes ahead only with at least one scanned item and no invalid ones.
                    // For example, 5 scanned items with 1 invalid shows "Please clear invalid
                    // serials", and nothing is submitted.
                    if (viewModel.InvalidScannedItems.Any())
                    {
                        var msgWindow = new MessageWindow("Please clear invalid serials");
                        msgWindow.ShowDialog();
                        return;
                    }

                    await viewModel.Submit();
                }
                else
                {
                    var msgWindow = new MessageWindow("No scanned items to submit");
                    msgWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void ValidSerials_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var window = new ValidSerialsWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private async void InvalidSerials_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var window = new InvalidSerialsWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }           

        private void Pending_Orders_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var window = new PendingOrderWindow(viewModel);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }           
        private void Reader_Connection_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // Passes the gate number from the page's own field, which holds the value the page
                // was constructed with.
                var window = new ReaderFilterWindow(selectedDockingGate);
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError(ex);
            }
        }

        private void Scan_Duration_Clicked(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                var window = new ScanDurationWindow();
                window.ShowDialog();

                // The scan duration is re-read only when the dialog reports a positive Result. A
                // cancelled dialog leaves the view model unchanged.
                if (window.Result)
                {
                    if (DataContext is ReceivingOrderDetailViewModel viewModel)
                    {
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
