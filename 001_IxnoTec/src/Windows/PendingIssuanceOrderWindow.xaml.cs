/*
 * Shows the pending issuance order from the given IssuanceOrderDetailViewModel. That view model
 * becomes the DataContext, so the XAML bindings read from it, and the window itself only handles
 * closing.
 */
using IxnoTec.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for PendingIssuanceOrderWindow.xaml
    /// </summary>
    public partial class PendingIssuanceOrderWindow : Window
    {
        private readonly IssuanceOrderDetailViewModel _viewModel; 
        public PendingIssuanceOrderWindow(IssuanceOrderDetailViewModel viewModel)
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
