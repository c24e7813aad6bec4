/*
 * Edits two independent lists of tag prefixes, pallet and rack, each loaded from and saved to its
 * own JSON file through SettingsManager<TagPrefixSettings>. The constructor loads both lists and
 * binds each to its list view. The add, remove and clear handlers change the in-memory lists and
 * then rebind the view. Edits reach the files only through OK, which sets Result, saves both lists
 * and closes. Closing any other way discards the edits and leaves Result false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IxnoTec.Services;
using IxnoTec.Models;

namespace IxnoTec.Windows
{
    public partial class PrefixWindowPutaway : Window
    {
        /// <summary>
        /// Stays false unless OK was clicked, so a caller can tell confirmed edits from a dismissed
        /// window.
        /// </summary>
        public bool Result { get; private set; }
        public List<string> PalletPrefixes { get; private set; }
        public List<string> RackPrefixes { get; private set; }
        /// <summary>
        /// Load and save both build their managers from these names, so pallet and rack prefixes
        /// live in separate files.
        /// </summary>
        private readonly string _palletSettingsFileName = "PalletPrefixSettings.json";
        private readonly string _rackSettingsFileName = "RackPrefixSettings.json";

        public PrefixWindowPutaway()
        {
            InitializeComponent();
            PalletPrefixes = new List<string>();
            RackPrefixes = new List<string>();
            LoadPrefixes();
        }

        /// <summary>
        /// Each list is loaded on its own, so a failure with one file does not affect the other. A
        /// null result or missing file is replaced by fresh defaults and written to disk. Any other
        /// error is shown and falls back to defaults in memory only. The ?? guards keep both lists
        /// non-null for the views and handlers.
        /// </summary>
        private void LoadPrefixes()
        {
            // Load Pallet Prefixes
            var palletSettingsManager = new SettingsManager<TagPrefixSettings>(_palletSettingsFileName);
            try
            {
                var settings = palletSettingsManager.LoadSettings();
                if (settings == null)
                {
                    // If settings are null, initialize them with default values
                    settings = new TagPrefixSettings();
                    palletSettingsManager.SaveSettings(settings);
                }
                PalletPrefixes = settings.Prefixes ?? new List<string>();
            }
            catch (System.IO.FileNotFoundException)
            {
                // If the file does not exist, create it with default values
                var defaultSettings = new TagPrefixSettings();
                palletSettingsManager.SaveSettings(defaultSettings);
                PalletPrefixes = defaultSettings.Prefixes ?? new List<string>();
            }
            catch (Exception ex)
            {
                // For any other exception, start from default values without writing them over
                // the stored file
                var defaultSettings = new TagPrefixSettings();
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
                PalletPrefixes = defaultSettings.Prefixes ?? new List<string>();
            }

            // The view holds the same list instance as PalletPrefixes, so later Add, Remove and
            // Clear calls change what it shows.
            palletPrefixListView.ItemsSource = PalletPrefixes;

            // Load Rack Prefixes
            var rackSettingsManager = new SettingsManager<TagPrefixSettings>(_rackSettingsFileName);
            try
            {
                var settings = rackSettingsManager.LoadSettings();
                if (settings == null)
                {
                    // If settings are null, initialize them with default values
                    settings = new TagPrefixSettings();
                    rackSettingsManager.SaveSettings(settings);
                }
                RackPrefixes = settings.Prefixes ?? new List<string>();
            }
            catch (System.IO.FileNotFoundException)
            {
                // If the file does not exist, create it with default values
                var defaultSettings = new TagPrefixSettings();
                rackSettingsManager.SaveSettings(defaultSettings);
                RackPrefixes = defaultSettings.Prefixes ?? new List<string>();
            }
            catch (Exception ex)
            {
                // For any other exception, start from default values without writing them over
                // the stored file
                var defaultSettings = new TagPrefixSettings();
                IxnoTec.Helpers.ViewHelper.ShowError(ex);
                RackPrefixes = defaultSettings.Prefixes ?? new List<string>();
            }

            rackPrefixListView.ItemsSource = RackPrefixes;
        }

        private void AddPallet_Click(object sender, RoutedEventArgs e)
        {
            // Input is trimmed and upper-cased before the duplicate check. For example, " ab "
            // becomes "AB", and a later "Ab" is ignored as a duplicate. Empty or whitespace-only
            // input adds nothing and leaves the text box as it is.
            var text = newPalletPrefixTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(text) && !PalletPrefixes.Contains(text.ToUpper()))
            {
                PalletPrefixes.Add(text.ToUpper());
                // Setting ItemsSource to null and back forces the ListView to redraw, because a
                // plain List<string> sends no change notifications.
                palletPrefixListView.ItemsSource = null;
                palletPrefixListView.ItemsSource = PalletPrefixes;
                newPalletPrefixTextBox.Clear();
            }
        }

        private void RemovePallet_Click(object sender, RoutedEventArgs e)
        {
            // Expects the clicked button's DataContext to be the row's prefix string; any other
            // sender is ignored. List.Remove deletes only the first matching entry.
            if (sender is Button button && button.DataContext is string selectedPrefix)
            {
                PalletPrefixes.Remove(selectedPrefix);
                palletPrefixListView.ItemsSource = null;
                palletPrefixListView.ItemsSource = PalletPrefixes;
            }
        }

        /// <summary>
        /// Uses the same trim, upper-case and duplicate rules as the pallet handler, but on the
        /// rack list and its view.
        /// </summary>
        private void AddRack_Click(object sender, RoutedEventArgs e)
        {
            var text = newRackPrefixTextBox.Text.Trim();
            if (!string.IsNullOrEmpty(text) && !RackPrefixes.Contains(text.ToUpper()))
            {
                RackPrefixes.Add(text.ToUpper());
                rackPrefixListView.ItemsSource = null;
                rackPrefixListView.ItemsSource = RackPrefixes;
                newRackPrefixTextBox.Clear();
            }
        }

        private void RemoveRack_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is string selectedPrefix)
            {
                RackPrefixes.Remove(selectedPrefix);
                rackPrefixListView.ItemsSource = null;
                rackPrefixListView.ItemsSource = RackPrefixes;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // New settings objects wrap the live lists, so any other TagPrefixSettings property
            // takes its default value. Both files are written before the window closes.
            Result = true;
            // Save Pallet Prefixes
            var palletSettingsManager = new SettingsManager<TagPrefixSettings>(_palletSettingsFileName);
            var palletSettings = new TagPrefixSettings { Prefixes = PalletPrefixes };
            palletSettingsManager.SaveSettings(palletSettings);

            // Save Rack Prefixes
            var rackSettingsManager = new SettingsManager<TagPrefixSettings>(_rackSettingsFileName);
            var rackSettings = new TagPrefixSettings { Prefixes = RackPrefixes };
            rackSettingsManager.SaveSettings(rackSettings);

            Close();
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clear only the prefixes in the currently active tab
            if (prefixTabControl.SelectedIndex == 0)
            {
                PalletPrefixes.Clear();
                palletPrefixListView.ItemsSource = null;
                palletPrefixListView.ItemsSource = PalletPrefixes;
            }
            else
            {
                RackPrefixes.Clear();
                rackPrefixListView.ItemsSource = null;
                rackPrefixListView.ItemsSource = RackPrefixes;
            }
        }
    }
}
