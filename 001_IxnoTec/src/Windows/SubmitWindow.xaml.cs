/*
 * Shows a message with yes/no choices; a click sets Result and closes the window, so the caller
 * reads Result once the window has closed.
 */
using IxnoTec.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    public partial class SubmitWindow : Window
    {
        public bool Result { get; private set; }

        public SubmitWindow(string message)
        {
            InitializeComponent();
            MessageText.Text = message;
            // Result starts false, so closing the window by other means reads as No.
            Result = false;
        }

        private void Yes_Clicked(object sender, MouseButtonEventArgs e)
        {
            Result = true;
            this.Close();
        }

        private void No_Clicked(object sender, MouseButtonEventArgs e)
        {
            Result = false;
            this.Close();
        }
    }
}
