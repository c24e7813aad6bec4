/*
 * Builds a dialog that lists the RFID stations, readers and antennas for one docking gate and lets
 * the user edit and save their antenna settings. On construction it fetches stations from
 * SyncService with the stored token and keeps only those for the selected gate. It then rebuilds
 * them as Station, ReaderConfig and AntennaConfig objects in the static StationList. Two saved
 * layers are applied on top: prefix and pallet values from AntennaFilterSettings.json, then full
 * antenna values from the temporary JSON file, so the temporary file wins. Saving writes both
 * files back from StationList and closes the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Text.Json;
using System.IO;
using IxnoTec.Models;
using IxnoTec.Services;

namespace IxnoTec.Windows
{
    public partial class ReaderFilterWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads UserSettings.json; the settings it loads provide the token passed to
        /// GetRfidStations.
        /// </summary>
        private SettingsManager<UserSettings> _userSettingsManager;
        private UserSettings _userSettings;
        private string _token;
        /// <summary>
        /// Relative path, so File.Exists, ReadAllText, WriteAllText and Delete resolve it against
        /// the process's current directory. LoadTemporarySettings, Save_Click and
        /// ClearTemporarySettings all use this same file.
        /// </summary>
        private const string TEMP_CONFIG_FILE = "temp_reader_config.json";

        /// <summary>
        /// Static, so every ReaderFilterWindow instance and the static clear methods see one shared
        /// list.
        /// </summary>
        private static ObservableCollection<Station> _stationList;

        /// <summary>
        /// Chooses the station filter in LoadReaderSettings and is fixed once the constructor sets
        /// it.
        /// </summary>
        private readonly int _selectedDockingGate; 

        public string StationName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// The getter creates an empty collection on first read, so callers never get null unless
        /// the setter is given null.
        /// </summary>
        public static ObservableCollection<Station> StationList 
        {
            get
            {
                if (_stationList == null)
                {
                    _stationList = new ObservableCollection<Station>();
                }
                return _stationList;
            }
            set
            {
                _stationList = value;
            }
        } 

        public static ObservableCollection<ReaderModel> ReaderList { get; private set; } = new ObservableCollection<ReaderModel>();
        /// <summary>
        /// Set to true only when the temporary file held at least one entry; it is never reset to
        /// false inside this class.
        /// </summary>
        public bool IsTemporary;

        /// <summary>
        /// The steps must run in this order. Settings must load before LoadReaderSettings reads the
        /// token, and the temporary settings can only match stations after StationList has been
        /// filled.
        /// </summary>
        public ReaderFilterWindow(int dockingGate) // Accept the selected value
        {
            InitializeComponent();
            DataContext = this;
            _selectedDockingGate = dockingGate; // Store the value for later use

            // Create a shared SettingsManager for loading and saving settings
            _userSettingsManager = new SettingsManager<UserSettings>("UserSettings.json");

            // Load user settings
            _userSettings = _userSettingsManager.LoadSettings();

            LoadReaderSettings();
            // Runs after LoadReaderSettings, which has already applied the prefix file. Any
            // antenna also present in the temporary file therefore ends with the temporary values
            // for both prefix and pallet.
            LoadTemporarySettings();
        }

        private void LoadReaderSettings()
        {
            try
            {
                // A failed call, or a response whose Success is false, leaves no stations to add.
                // An exception here skips the clear and the prefix load and goes straight to the
                // catch.
                var resp = SyncService.GetRfidStations(_userSettings.Token);

                // StationList is static and shared by every instance of this window, so it is
                // cleared even when the call fails or returns no stations; stations an earlier
                // window loaded for another gate are never shown or saved as this gate's.
                StationList.Clear();

                // A successful response with zero stations is treated like a failure: nothing is
                // added and no change notification is raised here.
                if (resp.Success && resp.Stations.Count > 0)
                {

                    // Filter stations based on the selected value
                    var filteredStations = _selectedDockingGate == 0
                        ? resp.Stations.Where(s => s.StationName.Contains("ReachTruck")) // 1-Pallet Station
                        : _selectedDockingGate == 2
                            ? resp.Stations.Where(s => s.StationName.Contains("DockingGate(M)")) // 2-Manual Station
                            : resp.Stations.Where(s => s.StationName.Contains($"DockingGate{_selectedDockingGate}")); // Docking Gate stations

                    // The filter is deferred LINQ over resp.Stations and uses case-sensitive
                    // Contains on the station name. Gate 0 keeps names containing "ReachTruck",
                    // and gate 2 keeps names containing "DockingGate(M)". Any other value, such as
                    // 3, keeps names containing "DockingGate3".
                    foreach (var item in filteredStations)
                    {
                        // A fresh Station is built instead of reusing the response object, so
                        // edits in the dialog change only these copies.
                        var station = new Station
                        {
                            StationName = item.StationName,
                            Description = item.Description
                        };
                        foreach (var reader in item.ReaderList)
                        {
                            // Every reader is marked connected and named by the response's Model
                            // value. Reader name together with IP address is the key later used to
                            // match saved settings.
                            var r = new ReaderConfig()
                            {
                                StationName = item.StationName,
                                ReaderName = reader.Model,
                                IPAddress = reader.IPAddress,
                                IsConnected = true,
                            };
                            foreach (var antenna in reader.Configs)
                            {
                                // The live values come from the server. PrefixFilter starts empty
                                // until a saved file supplies one. IsPallet is derived from the
                                // station name, so every antenna under a "ReachTruck" station
                                // starts as a pallet antenna.
                                var antConfig = new AntennaConfig()
                                {
                                    AntennaId = (ushort)antenna.AntNo,
                                    Power = antenna.Power,
                                    IsEnabled = antenna.Enable,
                                    TagCount = (int)antenna.SeenCount,
                                    Rssi = (int)antenna.RSSI,
                                    HoldSec = (int)antenna.TagHoldSecond,
                                    CanModify = true,
                                    PrefixFilter = "",
                                    IsPallet = item.StationName.Contains("ReachTruck")
                                };

                                // Antennas are matched later by AntennaId alone, so two antennas
                                // with the same id on one reader would let saved values reach only
                                // the first.
                                r.AntennaList.Add(antConfig);
                            }

                            // Only add the reader if it has antennas
                            if (r.AntennaList.Count > 0)
                            {
                                station.ReaderList.Add(r);
                            }
                        }

                        // Only add the station if it has readers
                        if (station.ReaderList.Count > 0)
                        {
                            StationList.Add(station);
                        }
                    }

                    // Notify the UI that the collection has changed
                    OnPropertyChanged(nameof(StationList));
                }

                // This runs even when the server call fails or returns nothing. It then finds no
                // station to match.
                LoadAntennaPrefixSettings();
            }
            catch (Exception ex)
            {
                // Whatever was added to StationList before the exception stays in it. The window
                // still opens, and LoadTemporarySettings still runs.
                MessageBox.Show($"Error loading reader settings: {ex.Message}");
            }
        }

        /// <summary>
        /// A missing file, an empty JSON array or a null result leaves the list untouched and
        /// IsTemporary false.
        /// </summary>
        private void LoadTemporarySettings()
        {
            try
            {
                if (File.Exists(TEMP_CONFIG_FILE))
                {
                    string json = File.ReadAllText(TEMP_CONFIG_FILE); 
                    // The file is produced by Save_Click, so its shape is a list of
                    // TempReaderConfig with nested reader and antenna settings. Malformed JSON
                    // throws and lands in the catch below.
                    var tempConfigs = JsonSerializer.Deserialize<List<TempReaderConfig>>(json);
                    if (tempConfigs != null && tempConfigs.Any())
                    {
                        foreach (var tempConfig in tempConfigs)
                        {
                            // Entries are applied in file order. An exception part-way, for
                            // example a null ReaderConfigs, stops the loop, so later entries and
                            // the IsTemporary flag are not set.
                            ApplySettings(tempConfig);
                        }
                        IsTemporary = true;
                    }


                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error applying temporary settings: {ex.Message}");
            }
        }
        /// <summary>
        /// Copies the whole of StationList, not just the entries the user changed, into the
        /// temporary file. It then writes the prefix file and closes the dialog.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var tempConfigs = new List<TempReaderConfig>();


                // Stations from other gates are not in StationList, so they drop out of the
                // temporary file at this save.
                foreach (var item in StationList)
                {
                    var tempConfig = new TempReaderConfig
                    {
                        StationName = item.StationName,
                        Description = item.Description,
                        ReaderConfigs = new List<TempReaderSettings>()
                    };

                    foreach (var reader in item.ReaderList)
                    {
                        var r = new TempReaderSettings
                        {
                            ReaderName = reader.ReaderName,
                            IPAddress = reader.IPAddress,
                            AntennaSettings = new List<TempAntennaSettings>()
                        };
                        foreach (var antenna in reader.AntennaList)
                        {
                            var antConfig = new TempAntennaSettings()
                            {
                                AntennaId = antenna.AntennaId,
                                IsEnabled = antenna.IsEnabled,
                                Power = antenna.Power,
                                Rssi = antenna.Rssi,
                                TagCount = antenna.TagCount,
                                HoldSec = antenna.HoldSec,
                                PrefixFilter = antenna.PrefixFilter,
                                IsPallet = antenna.IsPallet
                            };

                            r.AntennaSettings.Add(antConfig);
                        }
                        tempConfig.ReaderConfigs.Add(r);
                    }

                    tempConfigs.Add(tempConfig);
                }

                var options = new JsonSerializerOptions { WriteIndented = true };
                string json = JsonSerializer.Serialize(tempConfigs, options);
                // The file is overwritten, not merged, so its contents always mirror the stations
                // shown in this window at save time.
                File.WriteAllText(TEMP_CONFIG_FILE, json);

                // Save antenna prefix settings to the existing settings file
                SaveAntennaPrefixSettings();

                // If writing the temporary file throws, execution never reaches this point and the
                // dialog stays open with the error shown. A failure inside
                // SaveAntennaPrefixSettings is caught there, so the dialog still closes with true.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error saving settings: {ex.Message}");
            }
        }

        /// <summary>
        /// Applies one saved station onto the matching loaded station. The lookup goes station by
        /// name, then reader by name and IP, then antenna by id. Anything without a match at some
        /// level is skipped silently, so saved entries for hardware the server no longer reports
        /// have no effect.
        /// </summary>
        private void ApplySettings(TempReaderConfig tempConfig)
        {
            // Only the first station with this name is updated if names repeat.
            var station = StationList.FirstOrDefault(s => s.StationName == tempConfig.StationName);
            if (station == null)
            {
                return;
            }

            station.Description = tempConfig.Description;

            foreach (var tempReader in tempConfig.ReaderConfigs)
            {
                // Both name and IP must match. A reader whose IP changed on the server keeps its
                // server values.
                var reader = station.ReaderList.FirstOrDefault(r =>
                    r.ReaderName == tempReader.ReaderName &&
                    r.IPAddress == tempReader.IPAddress);

                if (reader != null)
                {
                    foreach (var tempAntenna in tempReader.AntennaSettings)
                    {
                        var antenna = reader.AntennaList.FirstOrDefault(a =>
                            a.AntennaId == tempAntenna.AntennaId);

                        if (antenna != null)
                        {
                            antenna.IsEnabled = tempAntenna.IsEnabled;
                            antenna.Power = tempAntenna.Power;
                            antenna.Rssi = tempAntenna.Rssi;
                            antenna.TagCount = tempAntenna.TagCount;
                            antenna.HoldSec = tempAntenna.HoldSec;
                            // A null prefix becomes empty and the text is upper-cased. For
                            // example, "ab1" is applied as "AB1".
                            antenna.PrefixFilter = (tempAntenna.PrefixFilter ?? "").ToUpper();
                            antenna.IsPallet = tempAntenna.IsPallet;
                        }
                    }
                }
            }

            // Raised once per applied station entry. This is the same property notification
            // LoadReaderSettings uses to refresh the bound view.
            OnPropertyChanged(nameof(StationList));
        }


        /// <summary>
        /// Nothing is written, but edits already made to the shared StationList objects stay in
        /// memory for the next window instance.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        // Save antenna prefix settings to existing AntennaFilterSettings.json
        private void SaveAntennaPrefixSettings()
        {
            try
            {
                // Flattens every antenna into one record keyed by station, reader name, IP and
                // antenna id. These are the same keys LoadAntennaPrefixSettings matches on.
                var antennaConfigs = new List<AntennaFilterConfig>();
                
                foreach (var station in StationList)
                {
                    foreach (var reader in station.ReaderList)
                    {
                        foreach (var antenna in reader.AntennaList)
                        {
                            antennaConfigs.Add(new AntennaFilterConfig
                            {
                                StationName = station.StationName,
                                ReaderName = reader.ReaderName,
                                IPAddress = reader.IPAddress,
                                AntennaId = antenna.AntennaId,
                                PrefixFilter = antenna.PrefixFilter ?? "",
                                IsPallet = antenna.IsPallet
                            });
                        }
                    }
                }

                var settings = new AntennaFilterSettings { AntennaConfigs = antennaConfigs };
                // Like the temporary file, the whole settings file is replaced, so stations not in
                // the current StationList are dropped from it.
                var manager = new SettingsManager<AntennaFilterSettings>("AntennaFilterSettings.json");
                manager.SaveSettings(settings);
            }
            catch (Exception ex)
            {
                // Errors are shown but not rethrown. This is why Save_Click continues and closes
                // the dialog even when this write fails.
                MessageBox.Show($"Error saving antenna prefix settings: {ex.Message}");
            }
        }

        // Load antenna prefix settings from existing AntennaFilterSettings.json
        private void LoadAntennaPrefixSettings()
        {
            try
            {
                var manager = new SettingsManager<AntennaFilterSettings>("AntennaFilterSettings.json");
                // A null result or a null AntennaConfigs list skips the loop and raises no
                // notification.
                var settings = manager.LoadSettings();
                
                if (settings?.AntennaConfigs != null)
                {
                    foreach (var config in settings.AntennaConfigs)
                    {
                        // An empty StationList means no entry matches and nothing changes.
                        var station = StationList.FirstOrDefault(s => s.StationName == config.StationName);
                        if (station != null)
                        {
                            var reader = station.ReaderList.FirstOrDefault(r => 
                                r.ReaderName == config.ReaderName && r.IPAddress == config.IPAddress);
                            if (reader != null)
                            {
                                var antenna = reader.AntennaList.FirstOrDefault(a => a.AntennaId == config.AntennaId);
                                if (antenna != null)
                                {
                                    // Unlike ApplySettings, the stored prefix is assigned without
                                    // upper-casing or null replacement.
                                    antenna.PrefixFilter = config.PrefixFilter;
                                    antenna.IsPallet = config.IsPallet;
                                }
                            }
                        }
                    }
                    OnPropertyChanged(nameof(StationList));
                }
            }
            catch (FileNotFoundException)
            {
                // File doesn't exist yet, which is fine for first run
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error loading antenna prefix settings: {ex.Message}");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Passing nameof(StationList) tells a binding on this DataContext to re-read the static
        /// list property.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The shape written to and read from the temporary file. Station, reader and antenna
        /// levels mirror the objects in StationList.
        /// </summary>
        public class TempReaderConfig
        {
            public string StationName { get; set; }
            public string Description { get; set; }
            public List<TempReaderSettings> ReaderConfigs { get; set; }
        }

        public class TempReaderSettings
        {
            public string ReaderName { get; set; }
            public string IPAddress { get; set; }
            public List<TempAntennaSettings> AntennaSettings { get; set; }
        }

        /// <summary>
        /// Holds every editable antenna value. The temporary file therefore restores more than the
        /// prefix file, which keeps only PrefixFilter and IsPallet.
        /// </summary>
        public class TempAntennaSettings
        {
            public ushort AntennaId { get; set; }
            public bool IsEnabled { get; set; }
            public decimal Power { get; set; }
            public int Rssi { get; set; }
            public int TagCount { get; set; }
            public int HoldSec { get; set; }
            public string PrefixFilter { get; set; } = "";
            public bool IsPallet { get; set; }
        }

        // Method to clear temporary settings
        public static void ClearTemporarySettings()
        {
            // Once the file is gone, the next window opens with server values plus any prefix
            // file, and IsTemporary stays false.
            if (File.Exists(TEMP_CONFIG_FILE))
            {
                File.Delete(TEMP_CONFIG_FILE);
            }
        }

        // Method to clear antenna prefix settings
        public static void ClearAntennaPrefixSettings()
        {
            // Uses the same relative file name that SaveAntennaPrefixSettings and
            // LoadAntennaPrefixSettings pass to SettingsManager.
            if (File.Exists("AntennaFilterSettings.json"))
            {
                File.Delete("AntennaFilterSettings.json");
            }
        }
    }
}
