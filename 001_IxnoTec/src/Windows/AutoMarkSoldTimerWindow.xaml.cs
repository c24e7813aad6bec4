/*
 * Lets the user change how often the shared auto-mark-sold timer fires. It shows the saved
 * interval and, on save, applies the new one to the timer and persists it in the user settings
 * file.
 */
using IxnoTec.Helpers;
using IxnoTec.Models;
using IxnoTec.Services;
using System;
using System.Windows;

namespace IxnoTec.Windows
{
    public partial class AutoMarkSoldTimerWindow : Window
    {
        private System.Timers.Timer _timer;
        private SettingsManager<UserSettings> _userSettingsManager;
        private UserSettings _userSettings;

        public AutoMarkSoldTimerWindow(System.Timers.Timer timer)
        {
            InitializeComponent();
            _timer = timer;

            _userSettingsManager = new SettingsManager<UserSettings>("UserSettings.json");
            _userSettings = _userSettingsManager.LoadSettings();

            timerIntervalUpDown.Value = _userSettings.AutoMarkSoldIntervalSeconds;
        }

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With the box empty, nothing changes, but the window still closes.
                if (timerIntervalUpDown.Value.HasValue)
                {
                    // The box holds seconds while Timer.Interval is in milliseconds: 30 becomes
                    // 30000.
                    _timer.Interval = timerIntervalUpDown.Value.Value * 1000;
                    _userSettings.AutoMarkSoldIntervalSeconds = timerIntervalUpDown.Value.Value;
                    _userSettingsManager.SaveSettings(_userSettings);
                }
                
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
