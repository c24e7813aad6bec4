/*
 * Dialog with three clear actions on the putaway view model. Clearing the pallet also resets the
 * rack, and clearing the rack resets only rack fields; each writes "None" into the serial, empties
 * RackId, drops the relevant locks, stops both scanners and then closes. Clear all is delegated to
 * the view model's ClearAll. Any exception skips Close and shows an error box, leaving
 * already-written fields reset.
 */
using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ClearPutawayWindow.xaml
    /// </summary>
    public partial class ClearPutawayWindow : Window
    {
        private readonly PutawayViewModel _viewModel;

        public ClearPutawayWindow(PutawayViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// Pallet clear resets pallet and rack serials and both locks, and empties both item
        /// collections before stopping the scanners.
        /// </summary>
        private async void ClearPallet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear pallet and stop scans
                _viewModel.PalletSerial = "None";
                _viewModel.RackSerial = "None"; // Also clear rack on pallet clear
                _viewModel.RackId = "";
                // Reset locks
                _viewModel.IsPalletLocked = false;
                _viewModel.IsRackLocked = false; // Unlock rack as well
                // AttachedItems may be null, hence the null-conditional; ObservableAttachedItems
                // is cleared without a check, so it must be non-null here.
                _viewModel.AttachedItems?.Clear(); // Clear the list data
                _viewModel.ObservableAttachedItems.Clear(); // Clear the UI collection

                // The scanners are stopped only after the state is reset; if either stop throws,
                // the fields stay cleared but the dialog does not close.
                await _viewModel.StopScanningPallet();
                await _viewModel.StopScanningRack(); // Stop rack scanner as well

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error clearing pallet: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rack clear leaves the pallet serial, the pallet lock and the attached items untouched,
        /// yet it still stops both the pallet and the rack scanner.
        /// </summary>
        private async void ClearRack_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear rack only
                _viewModel.RackSerial = "None";
                _viewModel.RackId = "";
                // Reset rack lock only
                _viewModel.IsRackLocked = false;

                await _viewModel.StopScanningPallet(); // Stop pallet scanner
                await _viewModel.StopScanningRack(); // Stop rack scanner

                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error clearing rack: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ClearAll is awaited before Close, so a failure keeps this dialog open.
                await _viewModel.ClearAll();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error clearing all: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
