/*
 * A window bound to one of four view models, each given as the DataContext by its own constructor,
 * which sets only the matching field. Clicking close calls that view model's SetWindowClosedTime
 * and then closes the window.
 */
using IxnoTec.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    public partial class ValidSerialsWindow : Window
    {
        /// <summary>
        /// Whichever constructor runs, the other three of these fields stay null for the window's
        /// lifetime.
        /// </summary>
        private readonly ReceivingOrderDetailViewModel _receivingViewModel;
        private readonly IssuanceOrderDetailViewModel _issuanceViewModel;
        private readonly PalletViewModel _palletViewModel;
        private readonly PalletPickingViewModel _palletPickingViewModel;
        public ValidSerialsWindow(ReceivingOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _receivingViewModel = viewModel;             
            this.DataContext = _receivingViewModel;
        }
        public ValidSerialsWindow(IssuanceOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _issuanceViewModel = viewModel;             
            this.DataContext = _issuanceViewModel;
        }
        public ValidSerialsWindow(PalletViewModel viewModel)
        {
            InitializeComponent();
            _palletViewModel = viewModel;
            this.DataContext = _palletViewModel;
        }
        public ValidSerialsWindow(PalletPickingViewModel viewModel)
        {
            InitializeComponent();
            _palletPickingViewModel = viewModel;
            this.DataContext = _palletPickingViewModel;
        }

        private void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Checks stop at the first non-null field; as each constructor sets only one, a single
            // view model is told, or none if null was passed in.
            if (_issuanceViewModel != null)
            {                
                _issuanceViewModel.SetWindowClosedTime();
            }
            else if (_receivingViewModel != null)
            {                
                _receivingViewModel.SetWindowClosedTime();
            }
            else if (_palletViewModel != null)
            {
                _palletViewModel.SetWindowClosedTime();
            }
            else if (_palletPickingViewModel != null)
            {
                _palletPickingViewModel.SetWindowClosedTime();
            }          

            // Only this click path calls SetWindowClosedTime; closing the window another way skips
            // it.
            this.Close();
        }
    }
}
