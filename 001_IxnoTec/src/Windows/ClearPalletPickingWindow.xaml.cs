/*
 * Dialog offering clear-all or clear-invalid on the pallet picking view model it is given. Clear
 * all closes the window and then awaits the view model, while clear invalid awaits before closing.
 * Any exception is caught and shown in an error message box.
 */
using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ClearPalletPickingWindow.xaml
    /// </summary>
    public partial class ClearPalletPickingWindow : Window
    {
        private readonly PalletPickingViewModel _viewModel;

        public ClearPalletPickingWindow(PalletPickingViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// The dialog closes before ClearAll is awaited, so an error from it is shown with no
        /// dialog behind it.
        /// </summary>
        private async void ClearAll_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
                await _viewModel.ClearAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error clearing items: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Awaiting before Close keeps the dialog open when ClearInvalid throws.
        /// </summary>
        private async void ClearInvalid_Clicked(object sender, RoutedEventArgs e)
        {
            try
            {
                await _viewModel.ClearInvalid();
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error clearing invalid items: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
