using System.Windows;

namespace IxnoTec.CustomMessageBox
{
    /// <summary>
    /// The window MaterialMessageBox fills in. OK gives OK; Cancel or closing gives Cancel.
    /// </summary>
    public partial class MessageBoxWindow : Window, IDisposable
    {
        public MessageBoxResult Result { get; set; } = MessageBoxResult.Cancel;

        public MessageBoxWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        /// <summary>
        /// Nothing to release: the window is closed by its buttons.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
