/*
 * Edits the server host and port of a passed AppSettings object. Each text box has a placeholder
 * text block that hides while the box has text and passes focus to the box when clicked. Saving
 * parses the address with UriBuilder, keeps only its host, takes the port from the box or else
 * from the address, writes both values and closes; on a parse error it shows a message and stays
 * open.
 */
using IxnoTec.CustomMessageBox;
using IxnoTec.Helpers;
using IxnoTec.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ServerSettingsWindows.xaml
    /// </summary>
    public partial class ServerSettingsWindows : Window
    {
        public AppSettings _appSettings;
        public ServerSettingsWindows(AppSettings appSettings)
        {
            InitializeComponent();
            _appSettings = appSettings;

            serverTxtBox.Text = appSettings.ServerHost;
            // The port is shown as text, and saveBtn_Click parses it back into a number.
            portTxtBox.Text = appSettings.ServerPort.ToString();
        }

        private void serverTxtBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                serverTxtBox.Focus();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void serverTxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(serverTxtBox.Text))
                {
                    serverTxtBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // An empty box shows its placeholder again.
                    serverTxtBlock.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void portTxtBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                portTxtBox.Focus();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void portTxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(portTxtBox.Text))
                {
                    portTxtBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    portTxtBlock.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string portStr = portTxtBox.Text;
                string serverStr = serverTxtBox.Text;
                int port = 0;
                UriBuilder uriBuilder = null;
                // An empty address clears the host to an empty string and the port to 0, whatever
                // the port box holds.
                if (!string.IsNullOrEmpty(serverStr))
                {
                    // Text without a scheme is read as http; scheme, path and query are later
                    // dropped, since only Host is stored.
                    uriBuilder = new UriBuilder(serverStr);
                    if (string.IsNullOrEmpty(portStr))
                    {
                        // The address's own port, else 443 for https and 80 otherwise.
                        port = uriBuilder.Port;
                    }
                    else
                        port = int.Parse(portStr);
                }
                // Both fields are assigned only after parsing succeeds, so an invalid address or
                // port leaves the settings unchanged.
                _appSettings.ServerHost = uriBuilder != null ? uriBuilder.Host : "";
                _appSettings.ServerPort = port;
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
                // The window stays open so the user can correct the input.
                MaterialMessageBox.ShowError("Please check the server address and port.", "Settings Error", false);
            }
        }
    }
}
