/*
 * Opens the login page in a frame once the window has loaded. It shows a gray overlay while the
 * window is inactive, hides the overlay when the window is activated, and clears keyboard focus
 * when the frame is clicked.
 */
using IxnoTec.Pages;
using IxnoTec.Windows;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for StartupWindow.xaml
    /// </summary>
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();
        }

        private void StartupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new LoginPage());
        }

        private void StartupWindow_Deactivated(object sender, EventArgs e)
        {
            grayOut.Visibility = System.Windows.Visibility.Visible;
        }

        private void StartupWindow_Activated(object sender, EventArgs e)
        {
            // Hidden rather than Collapsed keeps the overlay's layout space.
            grayOut.Visibility = System.Windows.Visibility.Hidden;
        }

        private void mainFrame_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Keyboard.ClearFocus();
        }
    }
}
