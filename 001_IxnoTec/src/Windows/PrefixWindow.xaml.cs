using IxnoTec.Models;
using IxnoTec.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IxnoTec.Windows
{
    /// <summary>
    /// Interaction logic for PrefixWindow.xaml
    /// </summary>
    public partial class PrefixWindow : Window
    {
        public bool Result { get; private set; }
        public List<string> Prefixes { get; private set; }
        private string _scannerType;
        private readonly string _settingsFileName;

        public PrefixWindow(string scannerType)
        {
            InitializeComponent();
            _scannerType = scannerType;
            // Each scanner type gets its own settings file. Example: scannerType "Pallet" reads
            // and writes "PalletPrefixSettings.json".
            _settingsFileName = scannerType + "PrefixSettings.json";
            Prefixes = new List<string>();
            LoadPrefixes();
        }

        /// <summary>
        /// A missing or empty file is replaced by an empty default that is written at once. Any
        /// other load failure is shown and leaves the stored file as it is.
        /// </summary>
        private void LoadPrefixes()
        {
            // Load existing prefixes from JSON file using SettingsManager
            var settingsManager = new SettingsManager<TagPrefixSettings>(_settingsFileName);
            TagPrefixSettings settings;
            try
            {
                settings = settingsManager.LoadSettings();
                // If settings is null (file exists but is empty/null), create default
                if (settings == null)
                {
                    settings = new TagPrefixSettings();
                    settingsManager.SaveSettings(settings);
                }
            }
            catch (FileNotFoundException)
            {
                // If file not found, create default settings silently
                settings = new TagPrefixSettings();
                settingsManager.SaveSettings(settings);
            }
            catch (Exception ex)
            {
                // For other errors, start from defaults without writing them over the stored file
                settings = new TagPrefixSettings();
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
            }

            // The list is shared with the ListView, so later edits change this same instance.
            Prefixes = settings.Prefixes ?? new List<string>();
            prefixListView.ItemsSource = Prefixes;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            string newPrefix = newPrefixTextBox.Text.Trim();
            // Prefixes are stored in upper case, so the duplicate check compares against the
            // upper-cased input.
            if (!string.IsNullOrEmpty(newPrefix) && !Prefixes.Contains(newPrefix.ToUpper()))
            {
                Prefixes.Add(newPrefix.ToUpper());
                // A plain List raises no change notifications, so resetting ItemsSource is what
                // forces the ListView to redraw.
                prefixListView.ItemsSource = null;
                prefixListView.ItemsSource = Prefixes;
                newPrefixTextBox.Clear();
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Each row's DataContext is its prefix string, which identifies the entry to
                // remove.
                string prefix = button.DataContext as string;
                if (prefix != null)
                {
                    Prefixes.Remove(prefix);
                    prefixListView.ItemsSource = null;
                    prefixListView.ItemsSource = Prefixes;
                }
            }
        }

        /// <summary>
        /// Only OK persists changes; closing the window any other way leaves the file as it was,
        /// though the in-memory list keeps the edits.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            // Save Prefixes to JSON file using SettingsManager
            var settingsManager = new SettingsManager<TagPrefixSettings>(_settingsFileName);
            var settings = new TagPrefixSettings
            {
                Prefixes = this.Prefixes
            };
            settingsManager.SaveSettings(settings);
            Close();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing affects only the in-memory list until OK is pressed.
            Prefixes.Clear();
            prefixListView.ItemsSource = null;
            prefixListView.ItemsSource = Prefixes;
        }
    }
}
