namespace IxnoTec.Models
{
    /// <summary>
    /// One antenna of a reader with its settings and read filters.
    /// </summary>
    public class AntennaModel
    {
        public ushort AntennaId { get; set; }
        /// <summary>Transmit power in dBm.</summary>
        public decimal Power { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsConnected { get; set; }
        /// <summary>Reads a tag needs before it is posted.</summary>
        public int TagCount { get; set; }
        /// <summary>Lowest RSSI a tag needs before it is posted.</summary>
        public int Rssi { get; set; }
        /// <summary>Index into the reader's RF mode table.</summary>
        public int Mode { get; set; }
        /// <summary>Seconds before a posted tag is posted again.</summary>
        public int HoldSec { get; set; }
        public string EpcPattern { get; set; } = "";
    }
}
