/*
 * Presents a pending picking order by binding the XAML to the PalletPickingViewModel passed in as
 * DataContext. The code here only adds a handler that closes the window.
 */
using IxnoTec.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for PendingPickingOrderWindow.xaml
    /// </summary>
    public partial class PendingPickingOrderWindow : Window
    {
        private readonly PalletPickingViewModel _viewModel;
        public PendingPickingOrderWindow(PalletPickingViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
        }

        private void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
