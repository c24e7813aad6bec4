/*
 * Displays a pending receiving order by making the supplied ReceivingOrderDetailViewModel the
 * DataContext for the XAML bindings. The only logic of its own is the close handler.
 */
using IxnoTec.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for PendingOrderWindow.xaml
    /// </summary>
    public partial class PendingOrderWindow : Window
    {
        private readonly ReceivingOrderDetailViewModel _viewModel; 
        public PendingOrderWindow(ReceivingOrderDetailViewModel viewModel)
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
