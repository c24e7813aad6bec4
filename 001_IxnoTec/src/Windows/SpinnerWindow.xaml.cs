/*
 * Shows a window with a spinner and a caller-supplied message.
 */
using System.Windows;
using IxnoTec.Helpers;
using IxnoTec.Services;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for SpinnerWindow.xaml
    /// </summary>
    public partial class SpinnerWindow : Window
    {
        public SpinnerWindow(string text)
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates spinnerText.
            this.spinnerText.Text = text;
        }
    }
}
