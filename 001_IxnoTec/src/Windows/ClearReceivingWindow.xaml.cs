using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ClearReceivingWindow.xaml
    /// </summary>
    public partial class ClearReceivingWindow : Window
    {
        private readonly ReceivingOrderDetailViewModel _viewModel;

        public ClearReceivingWindow(ReceivingOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// Close happens before ClearAll completes; any error is reported after the dialog is gone.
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
        /// Waits for ClearInvalid before closing, so the dialog remains if it throws.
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
