/*
 * Dialog that lets the user clear all items or only invalid items on the supplied pallet view
 * model. The all path closes first and then awaits, and the invalid path awaits and then closes.
 * Exceptions from either path are shown in a message box.
 */
using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ClearPalletWindow.xaml
    /// </summary>
    public partial class ClearPalletWindow : Window
    {
        private readonly PalletViewModel _viewModel;

        public ClearPalletWindow(PalletViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// Close precedes the await, so a failure in ClearAll is reported after the dialog has
        /// closed.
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
        /// Close follows the await, so the dialog remains if ClearInvalid throws.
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
