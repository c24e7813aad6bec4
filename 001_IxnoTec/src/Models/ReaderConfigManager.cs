using System.Collections.Generic;
using System.Text.Json;

namespace IxnoTec.Models
{
    /// <summary>
    /// Holds antenna/IP pool configurations
    /// </summary>
    public class AntennaFilterSettings
    {
        /// <summary>
        /// List of antenna/IP configurations
        /// </summary>
        public List<AntennaFilterConfig> AntennaConfigs { get; set; } = new List<AntennaFilterConfig>();
    }

    /// <summary>
    /// Configuration for a single antenna or IP pool
    /// </summary>
    public class AntennaFilterConfig
    {
        /// <summary>
        /// Station name
        /// </summary>
        public string? StationName { get; set; }
        
        /// <summary>
        /// Reader name/hostname
        /// </summary>
        public string? ReaderName { get; set; }
        
        /// <summary>
        /// Fixed IP address for this pool
        /// </summary>
        public string? IPAddress { get; set; }
        
        /// <summary>
        /// Antenna ID
        /// </summary>
        public ushort AntennaId { get; set; }
        
        /// <summary>
        /// Whether this is a pallet antenna configuration
        /// </summary>
        public bool IsPallet { get; set; }
        
        /// <summary>
        /// Comma-separated list of filter prefixes for this antenna
        /// </summary>
        public string PrefixFilter { get; set; } = "";
    }
}
