/*
 * Window showing invalid serials for one of four view models. The constructor overload chosen sets
 * only the matching field and makes that view model the DataContext, which the XAML bindings read.
 * On close, the handler records the close time on whichever field is non-null, then closes.
 */
using IxnoTec.ViewModels;
using MongoDB.Bson.IO;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Core.Converters;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for InvalidSerialsWindow.xaml
    /// </summary>
    public partial class InvalidSerialsWindow : Window
    {
        /// <summary>
        /// Exactly one of these four fields is assigned per instance, by the constructor used; the
        /// other three stay null.
        /// </summary>
        private readonly ReceivingOrderDetailViewModel _receivingViewModel;
        private readonly IssuanceOrderDetailViewModel _issuanceViewModel;
        private readonly PalletViewModel _palletViewModel;
        private readonly PalletPickingViewModel _palletPickingViewModel;

        public InvalidSerialsWindow(ReceivingOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _receivingViewModel = viewModel;
            this.DataContext = _receivingViewModel;
        }

        public InvalidSerialsWindow(IssuanceOrderDetailViewModel viewModel)
        {
            InitializeComponent();
            _issuanceViewModel = viewModel;
            this.DataContext = _issuanceViewModel;
        }

        public InvalidSerialsWindow(PalletViewModel viewModel)
        {
            InitializeComponent();
            _palletViewModel = viewModel;
            this.DataContext = _palletViewModel;
        }

        public InvalidSerialsWindow(PalletPickingViewModel viewModel)
        {
            InitializeComponent();
            _palletPickingViewModel = viewModel;
            this.DataContext = _palletPickingViewModel;
        }

        /// <summary>
        /// The handler takes MouseButtonEventArgs, so it is wired to a mouse event rather than a
        /// Click. Since only one field is set, the order of the checks does not change which view
        /// model gets SetWindowClosedTime.
        /// </summary>
        private void Close_Clicked(object sender, MouseButtonEventArgs e)
        {
            // Set WindowClosedTime on the appropriate viewmodel before closing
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
            // Close runs even if no field matched, for example when a null view model was passed
            // to the constructor.
            Close();
        }
    }
}
