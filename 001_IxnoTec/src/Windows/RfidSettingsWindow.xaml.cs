/*
 * Shows the API key and route from the RfidSettings it is given; on save, it writes the edited
 * text back into that object and closes, and any other way of closing leaves the object unchanged.
 */
using IxnoTec.Models;
using System.Windows;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for RfidSettingsWindow.xaml
    /// </summary>
    public partial class RfidSettingsWindow : Window
    {
        public RfidSettings _rfidSettings;

        public RfidSettingsWindow(RfidSettings rfidSettings)
        {
            InitializeComponent();
            _rfidSettings = rfidSettings;

            apiKeyTxtBox.Text = _rfidSettings.ApiKey;
            apiRouteTxtBox.Text = _rfidSettings.ApiRoute;
        }

        public void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            _rfidSettings.ApiKey = apiKeyTxtBox.Text;
            _rfidSettings.ApiRoute = apiRouteTxtBox.Text;
            Close();
        }
    }
}
