/*
 * Edits one RFID reader's connection. The constructor copies host and port from the wrapped reader
 * and enables controls by its connection state: address and port are editable only while
 * disconnected, and the read toggle only while connected. Connecting uses the typed host and port
 * and then closes the window; disconnecting keeps the window open and resets the controls by hand.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for ReaderSettingsWindow.xaml
    /// </summary>
    public partial class ReaderSettingsWindow : Window
    {
        public ReaderModel rfidReader;
        public ReaderSettingsWindow(ReaderModel reader)
        {
            InitializeComponent();
            rfidReader = reader;

            ipTxtBox.Text = reader.RfidReader.HostName;
            ipTxtBox.IsEnabled = !reader.RfidReader.IsConnected;

            // The port is shown as an int here, and connectBtn_Click casts it back to uint.
            portIntegerUpDown.Value = (int)reader.RfidReader.Port;
            portIntegerUpDown.IsEnabled = !reader.RfidReader.IsConnected;

            readBtn.IsEnabled = reader.RfidReader.IsConnected;
            // The toggle shows whether the model is already reading when the window opens.
            readBtn.IsChecked = reader.IsReading;
            
            UpdateInfo();
        }

        private void connectBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This branch tests the model's IsConnected, while the constructor and UpdateInfo
                // test the wrapped RfidReader's.
                if (rfidReader.IsConnected)
                {
                    rfidReader.ForceDisconnect();
                    // The labels are reset to bare prefixes here rather than through UpdateInfo.
                    modelTxtBlock.Text = "Model: ";
                    versionTxtBlock.Text = "Firmware Version: ";
                    connectBtn.Content = "Connect";
                    ipTxtBox.IsEnabled = true;
                    portIntegerUpDown.IsEnabled = true;
                    readBtn.IsEnabled = false;
                }
                else
                {
                    rfidReader.Connect(ipTxtBox.Text, (uint)portIntegerUpDown.Value);
                    // The window closes right after connecting, so its labels never show the new
                    // model or firmware.
                    Close();
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
            
        }
        private void UpdateInfo()
        {
            try
            {
                // Capabilities are read only while the reader is connected; otherwise the labels
                // show Not Connected.
                modelTxtBlock.Text = "Model: " + (rfidReader.RfidReader.IsConnected ? rfidReader.RfidReader.ReaderCapabilities.ModelName : "Not Connected");
                versionTxtBlock.Text = "Firmware Version: " + (rfidReader.RfidReader.IsConnected ? rfidReader.RfidReader.ReaderCapabilities.FirwareVersion : "Not Connected");
                connectBtn.Content = (rfidReader.RfidReader.IsConnected ? "Disconnect" : "Connect");
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

        }
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void readBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // IsChecked already holds the new state when Click fires, so checked means start
                // reading.
                if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value)
                {
                    rfidReader.StartRfidReading();
                }
                else
                {
                    rfidReader.StopRfidReading();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
