/*
 * Lets the user edit the settings of each antenna on one reader (power, on/off, hold seconds, RSSI
 * threshold, tag count and EPC pattern) and hands the edited list back to the caller. Picking a
 * connected antenna in the combo box sets SelectedItem and loads its values into the controls.
 * Each control's change handler then clamps the new value, writes it into the matching antenna of
 * the view model's list and writes the clamped value back to the control. On confirmation, the
 * apply buttons expose that list through TransmitData, and ApplyGroup marks a group-wide apply.
 * The caller reads both after the window closes.
 */
using IxnoTec.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using IxnoTec.CustomMessageBox;
using IxnoTec.Helpers;
using IxnoTec.Models;

namespace IxnoTec.Windows
{
    public partial class AntennaSettingsWindow : Window
    {
        private AntennaSettingsViewModel _viewModel;
        /// <summary>
        /// The antenna being edited. It is set only for connected antennas, and its AntennaId is
        /// the key every handler uses to find the view-model entry to update. While it is null, the
        /// handlers write nothing.
        /// </summary>
        private AntennaModel SelectedItem;
        /// <summary>
        /// Read by the caller after closing. It starts as the list passed in, so a cancel or a
        /// plain close leaves the caller with its own reference. A confirmed apply replaces it with
        /// the view model's list.
        /// </summary>
        public List<AntennaModel> TransmitData;

        /// <summary>
        /// True only after a confirmed apply to the reader group; it stays false on every other way
        /// of closing.
        /// </summary>
        public bool ApplyGroup;

        public AntennaSettingsWindow(List<AntennaModel> antennas,string readerName)
        {
            DataContext = _viewModel = new AntennaSettingsViewModel(antennas);
            TransmitData = antennas;
            InitializeComponent();
            readerTxtBlock.Text = $"Reader: {readerName}";
        }

        

        private void antennaSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The same normalized value is shown in the power box and, for a selected antenna,
                // stored as its Power.
                powerIntegrationUpDown.Text =  FormatHelper.Normalize(Convert.ToDecimal(e.NewValue)).ToString();
                if (SelectedItem != null)
                {
                    // Each handler finds the edited antenna by AntennaId in the view model's list
                    // and changes that entry in place.
                    _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).Power = FormatHelper.Normalize(Convert.ToDecimal(e.NewValue));
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void antennaBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedItem != null)
                {
                    // The toggle's checked state becomes the antenna's IsEnabled.
                    _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).IsEnabled = (sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked.Value;
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
        
        private void antennaComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var item = (sender as ComboBox).SelectedItem as AntennaModel;
                // Only connected antennas can be edited. Otherwise the panels are disabled and
                // SelectedItem keeps whichever antenna was selected before.
                if (item != null && item.IsConnected)
                {
                    // SelectedItem is set before the controls are filled, so any change handlers
                    // raised by the assignments below write to this antenna, not the previous one.
                    SelectedItem = item;
                    powerIntegrationUpDown.Text = item.Power.ToString();
                    antennaBtn.IsChecked = item.IsEnabled;
                    holdSecondIntegerUpDown.Value = item.HoldSec;
                    rssiIntegerUpDown.Value = item.Rssi;
                    countIntegerUpDown.Value = item.TagCount;
                    filterTxtBox.Text = item.EpcPattern;
                    togglePanel.IsEnabled = true;
                    settingPanel.IsEnabled = true;
                    filterTxtBox.IsEnabled = true;
                }
                else
                {
                    togglePanel.IsEnabled = false;
                    settingPanel.IsEnabled = false;
                }
                
               
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void holdSecondIntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (SelectedItem != null)
                {
                    if (e.NewValue != null)
                    {
                        double value = 0;

                        // Hold time is clamped at zero from below: -5 becomes 0, 7 stays 7.
                        if ((int)e.NewValue < 0)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = (int)e.NewValue;
                        }

                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).HoldSec = (int)value;

                        // Writes the clamped value back so the box shows what was stored. A
                        // repeated call sees an in-range value and leaves it unchanged.
                        holdSecondIntegerUpDown.Value = (int)value;
                    }
                    else
                    {
                        // A cleared box resets hold time to 0 in both the model and the control.
                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).HoldSec = 0;

                        holdSecondIntegerUpDown.Value = 0;
                    }
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void rssiIntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (SelectedItem != null)
                {
                    if (e.NewValue != null)
                    {
                        double value = 0;

                        // RSSI is kept within -120..0: -130 becomes -120, 5 becomes 0, -70 stays
                        // -70.
                        if ((int)e.NewValue < -120)
                        {
                            value = -120;
                        }
                        else if ((int)e.NewValue > 0)
                        {
                            value = 0;
                        }

                        else
                        {
                            value = (int)e.NewValue;
                        }

                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).Rssi = (int)value;

                        // Shows the clamped RSSI in the box, matching what the model now holds.
                        rssiIntegerUpDown.Value = (int)value;
                    }
                    else
                    {
                        // Clearing the box stores 0, the top of the allowed range.
                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).Rssi = 0;

                        rssiIntegerUpDown.Value = 0;
                    }
                }
               
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void countIntegerUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (SelectedItem != null)
                {
                    if (e.NewValue != null)
                    {
                        double value = 0;

                        // Tag count cannot go negative: -3 becomes 0.
                        if ((int)e.NewValue < 0)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = (int)e.NewValue;
                        }

                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).TagCount = (int)value;

                        countIntegerUpDown.Value = (int)value;
                    }
                    else
                    {
                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).TagCount = 0;

                        countIntegerUpDown.Value = 0;
                    }
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void applyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close() runs whatever the answer. Only OK replaces TransmitData, so Cancel
                // leaves the caller with the list it passed in.
                var result = MaterialMessageBox.ShowWithCancel("Confirm", "Are you sure apply the settings to the reader?", false);

                if (result == MessageBoxResult.OK)
                {
                    TransmitData = _viewModel.Antennas;
                }

                Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
           
        }

        private void applyGrpBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var result = MaterialMessageBox.ShowWithCancel("Confirm", "Are you sure apply the settings to the reader group?", false);

                if (result == MessageBoxResult.OK)
                {
                    TransmitData = _viewModel.Antennas;
                    // Set together with TransmitData so the caller can tell a group apply from a
                    // single-reader apply.
                    ApplyGroup = true;
                }

                Close();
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

        private void powerIntegrationUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Power stored when the box is cleared; it equals the lower clamp bound.
            int defaultPower = 10;

            try
            {
                if (SelectedItem != null)
                {
                    if (e.NewValue != null)
                    {
                        double value = 0;

                        // Power is kept within 10..30: 35 becomes 30, 8 becomes 10, and 22.5 stays
                        // 22.5, then goes through FormatHelper.Normalize before being stored.
                        if ((decimal)e.NewValue > 30)
                        {
                            value = 30;
                        }
                        else if ((decimal)e.NewValue < 10)
                        {
                            value = 10;
                        }
                        else
                        {
                            value = (double)(decimal)e.NewValue;
                        }


                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).Power = FormatHelper.Normalize(Convert.ToDecimal(value));

                        // Shows the clamped value in the box, while the model gets the normalized
                        // one.
                        powerIntegrationUpDown.Value = (decimal)value;
                    }
                    else
                    {
                        _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).Power = defaultPower;

                        powerIntegrationUpDown.Value = defaultPower;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }

        private void filterTxtBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (SelectedItem != null)
                {
                    // The filter text is stored exactly as typed.
                    _viewModel.Antennas.FirstOrDefault(x => x.AntennaId == SelectedItem.AntennaId).EpcPattern = filterTxtBox.Text;
                }
                
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
           
        }
    }
}
