/*
 * Dialog that clears items on the issuance view model passed in, either all of them or only the
 * invalid ones. Clear all closes the window before awaiting the work, while clear invalid awaits
 * first and closes afterwards, so only a failing invalid-clear leaves the dialog open. Either
 * failure is reported in a message box.
 */
using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ClearIssuanceWindow.xaml
    /// </summary>
    public partial class ClearIssuanceWindow : Window
    {
        private readonly IssuanceOrderDetailViewModel _viewModel;

        public ClearIssuanceWindow(IssuanceOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
        }

        /// <summary>
        /// Because Close runs first, an exception from ClearAll surfaces as a message box after
        /// this dialog is already gone.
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
        /// Close runs only after ClearInvalid completes, so if it throws, the dialog stays open
        /// behind the error box.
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
