/*
 * Dialog for editing three reader filter values held by UserSettings.Current. The constructor
 * copies them into the input controls. SaveSettings_Click writes them back and persists them with
 * Save. Nothing is assigned until every input has a value. An exception during assigning or saving
 * is shown as an error and leaves the dialog open.
 */
using System;
using System.Windows;
using IxnoTec.Models;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for MqttFilterSettings.xaml
    /// </summary>
    public partial class MqttFilterSettings : Window
    {
        private UserSettings _userSettings;

        public MqttFilterSettings()
        {
            InitializeComponent();
            _userSettings = UserSettings.Current;
            // Must run after InitializeComponent, because it writes to the input controls created
            // there.
            LoadCurrentSettings();
        }

        private void LoadCurrentSettings()
        {
            // Load values from UserSettings
            RssiInput.Value = _userSettings.ReaderRssi;
            TagSeenInput.Value = _userSettings.ReaderTagSeenCount;
            TagHoldInput.Value = _userSettings.TagHoldSeconds;
        }

        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Validate input values
                if (!RssiInput.Value.HasValue || !TagSeenInput.Value.HasValue || !TagHoldInput.Value.HasValue)
                {
                    MessageBox.Show("Please enter valid values for all settings", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    // Returning here keeps the dialog open and leaves UserSettings untouched.
                    return;
                }

                // Save values to UserSettings
                _userSettings.ReaderRssi = RssiInput.Value.Value;
                _userSettings.ReaderTagSeenCount = TagSeenInput.Value.Value;
                _userSettings.TagHoldSeconds = TagHoldInput.Value.Value;
                // The three assignments above happen before Save, and the catch below does not
                // undo them if Save throws.
                _userSettings.Save();

                MessageBox.Show("Filter settings saved successfully", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Closes without saving, so any edits in the inputs are dropped.
        /// </summary>
        private void closeBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
