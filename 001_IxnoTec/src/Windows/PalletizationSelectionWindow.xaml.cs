/*
 * Asks whether to palletize or depalletize. Clicking one of the two choices sets SelectedMode to
 * true or false and closes the window, so callers read SelectedMode once it is closed.
 */
using System.Windows;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for PalletizationSelectionWindow.xaml
    /// </summary>
    public partial class PalletizationSelectionWindow : Window
    {
        public bool? SelectedMode { get; private set; }

        public PalletizationSelectionWindow()
        {
            InitializeComponent();
            SelectedMode = null;
        }

        private void Palletize_Clicked(object sender, MouseButtonEventArgs e)
        {
            SelectedMode = true;
            Close();
        }

        private void Depalletize_Clicked(object sender, MouseButtonEventArgs e)
        {
            SelectedMode = false;
            Close();
        }

        /// <summary>
        /// Closing here leaves SelectedMode null, which means no choice was made.
        /// </summary>
        private void closeBtn_Click(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
