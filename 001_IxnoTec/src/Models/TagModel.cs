/*
 * Holds one tag sighting as ReaderModel builds it: the trimmed EPC, peak RSSI, reader name,
 * antenna id, seen count, local seen time and station. RSSI, READER, COUNT and SeenTime raise
 * PropertyChanged on every set, even when the value is unchanged. The other properties do not, so
 * bound views won't see changes to them.
 */
using System;
using System.ComponentModel;

namespace IxnoTec.Models
{
    public class TagModel : INotifyPropertyChanged
    {
        public string EPC { get; set; }
        private int _rssi;
        public int RSSI
        {
            get { return _rssi; }
            set { _rssi = value; OnPropertyChanged("RSSI"); }
        }
        public ushort ANTENNA { get; set; }

        private string _reader;
        public string READER
        {
            get { return _reader; }
            set { _reader = value; OnPropertyChanged("READER"); }
        }


        private int _count;
        public int COUNT
        {
            get { return _count; }
            set { _count = value; OnPropertyChanged("COUNT"); }
        }
        public bool IsPosted { get; set; }
        public bool IsPostable { get; set; }

        private DateTime _seenTime;
        public DateTime SeenTime
        {
            get { return _seenTime; }
            set { _seenTime = value; OnPropertyChanged("SeenTime"); }
        }
        public string STATION { get; set; }
        /// <summary>
        /// Null until a posting time is assigned.
        /// </summary>
        public DateTime? PostedDate { get; set; }

        #region NotifyChange
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
