/*
 * Edits the batch size, sync interval and always-full-sync flag of an AppSettings object in place.
 * The constructor loads the current values into the controls, and the save handler writes them
 * back into that same object before closing.
 */
using System;
using System.Windows;
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using IxnoTec.ViewModels;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for SyncSettingsWindow.xaml
    /// </summary>
    public partial class SyncSettingsWindow : Window
    {
        public AppSettings _syncSettings;

        public SyncSettingsWindow(AppSettings syncSettings)
        {
            InitializeComponent();
            _syncSettings = syncSettings;
            this.batchIntegerUpDown.Text = _syncSettings.BatchSize.ToString();
            this.intervalIntegerUpDown.Text = _syncSettings.SyncInterval.ToString();
            this.syncToggleSwitch.IsOn = _syncSettings.AlwaysFullSync;
        }

        public void saveBtn_Click(Object sender, RoutedEventArgs e)
        {
            try
            {
                // save sync settings; both are parsed before either is written, so a bad value
                // leaves the settings as they were.
                var batchSize = int.Parse(this.batchIntegerUpDown.Text);
                _syncSettings.SyncInterval = int.Parse(this.intervalIntegerUpDown.Text);
                _syncSettings.BatchSize = batchSize;
                // The toggle needs no parsing and is only written once both numbers have parsed.
                _syncSettings.AlwaysFullSync = this.syncToggleSwitch.IsOn;

                this.Close();
            }
            catch (Exception ex)
            {
                // A failed parse is only logged; Close is skipped, so the window stays open with
                // the entered text.
                LogHelper.LogError(ex);
            }
        }
    }
}
