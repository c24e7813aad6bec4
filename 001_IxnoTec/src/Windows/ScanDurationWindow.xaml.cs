/*
 * Lets the user choose a scan duration in seconds, accepts only values from 3 to 30, and stores
 * the chosen value as plain text in a settings file. The constructor loads the stored value into
 * ScanDuration and then checks the text box. Each text change runs the check again, which sets the
 * error message, the red border and whether Save is enabled. Save writes ScanDuration and closes
 * with Result true, and Cancel closes with Result false. GetScanDuration reads the same file
 * without opening the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using IxnoTec.Helpers;

namespace IxnoTec.Windows
{
    public partial class ScanDurationWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// This is a relative file name, so it resolves against the process's current directory.
        /// </summary>
        private const string SETTINGS_FILE = "ScanDurationSettings.txt";
        /// <summary>
        /// These are inclusive bounds. DEFAULT_DURATION replaces any stored value that is missing,
        /// unreadable or outside them.
        /// </summary>
        private const int MIN_DURATION = 3;
        private const int MAX_DURATION = 30;
        private const int DEFAULT_DURATION = 5;

        private int _scanDuration;
        private bool _isValid;

        public ScanDurationWindow()
        {
            InitializeComponent();
            // Bindings in the markup resolve against the window itself.
            this.DataContext = this;
            
            // Loading comes first so the stored value is in place before the input is checked.
            LoadSettings();
            ValidateInput();
        }

        #region Properties

        public int ScanDuration
        {
            get { return _scanDuration; }
            set
            {
                if (_scanDuration != value)
                {
                    _scanDuration = value;
                    OnPropertyChanged(nameof(ScanDuration));
                }
            }
        }

        public string CurrentValueText
        {
            get { return $"Current: {_scanDuration} seconds"; }
        }

        public bool Result { get; private set; }

        /// <summary>
        /// The setter writes SaveButton.IsEnabled only when the state changes, so the button
        /// follows each change in the check result.
        /// </summary>
        private bool IsValid
        {
            get { return _isValid; }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    SaveButton.IsEnabled = value;
                }
            }
        }

        #endregion

        #region Event Handlers

        private void DurationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateInput();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Invalid input does nothing and the window stays open. SaveSettings rethrows a
                // failed write, which is shown here and also leaves the window open.
                if (IsValid)
                {
                    SaveSettings();
                    Result = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError($"Error saving scan duration settings: {ex.Message}");
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        #endregion

        #region Validation

        private void ValidateInput()
        {
            int value;
            // For example, "abc" or a number too large for int fails parsing and gets the number
            // message. "2" parses but fails the range check and gets the range message. "12"
            // passes and hides the message.
            bool isNumber = int.TryParse(DurationTextBox.Text, out value);
            bool inRange = isNumber && value >= MIN_DURATION && value <= MAX_DURATION;

            if (!isNumber)
            {
                ShowValidationError("Please enter a valid number.");
                IsValid = false;
            }
            else if (!inRange)
            {
                ShowValidationError($"Duration must be between {MIN_DURATION} and {MAX_DURATION} seconds.");
                IsValid = false;
            }
            else
            {
                HideValidationError();
                IsValid = true;
            }
        }

        private void ShowValidationError(string message)
        {
            ValidationMessage.Text = message;
            ValidationMessage.Visibility = Visibility.Visible;
            DurationTextBox.BorderBrush = Brushes.Red;
        }

        private void HideValidationError()
        {
            ValidationMessage.Visibility = Visibility.Collapsed;
            DurationTextBox.BorderBrush = Brushes.LightGray;
        }

        #endregion

        #region File Operations

        private void LoadSettings()
        {
            try
            {
                if (File.Exists(SETTINGS_FILE))
                {
                    string content = File.ReadAllText(SETTINGS_FILE).Trim();
                    int value;
                    // A file holding "45" or "five" falls back to 5, just like a missing file. A
                    // read error is shown and also falls back to 5.
                    if (int.TryParse(content, out value) && value >= MIN_DURATION && value <= MAX_DURATION)
                    {
                        ScanDuration = value;
                    }
                    else
                    {
                        ScanDuration = DEFAULT_DURATION;
                    }
                }
                else
                {
                    ScanDuration = DEFAULT_DURATION;
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError($"Error loading scan duration settings: {ex.Message}");
                ScanDuration = DEFAULT_DURATION;
            }
        }

        private void SaveSettings()
        {
            try
            {
                // Only the bare number is written, which is the form that LoadSettings and
                // GetScanDuration parse back.
                File.WriteAllText(SETTINGS_FILE, ScanDuration.ToString());
            }
            catch (Exception ex)
            {
                throw new Exception($"Failed to save scan duration settings: {ex.Message}");
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Applies the same parse and range rules as LoadSettings without needing a window
        /// instance. It returns 5 when the file is missing, invalid or unreadable, and it shows any
        /// read error to the user.
        /// </summary>
        public static int GetScanDuration()
        {
            try
            {
                if (File.Exists(SETTINGS_FILE))
                {
                    string content = File.ReadAllText(SETTINGS_FILE).Trim();
                    int value;
                    if (int.TryParse(content, out value) && value >= MIN_DURATION && value <= MAX_DURATION)
                    {
                        return value;
                    }
                }
            }
            catch (Exception ex)
            {
                ViewHelper.ShowError($"Error reading scan duration settings: {ex.Message}");
            }

            return DEFAULT_DURATION;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
