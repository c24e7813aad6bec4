/*
 * Wraps a list of antenna models for an antenna settings view.
 */
using IxnoTec.Models;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IxnoTec.ViewModels
{
    public class AntennaSettingsViewModel
    {
        public List<AntennaModel> Antennas { get; set; }

        public AntennaSettingsViewModel(List<AntennaModel> antennas)
        {
            // Stores the caller's list itself, not a copy.
            Antennas = antennas;
        }
    }
}
