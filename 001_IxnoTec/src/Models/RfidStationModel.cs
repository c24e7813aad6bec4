/*
 * Groups the readers of one RFID station together with its id, name, description and active flag.
 * Only replacing ReaderList as a whole raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace IxnoTec.Models
{
    public class RfidStationModel : INotifyPropertyChanged
    {
        public int StationId { get; set; }
        public string StationName { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }

        /// <summary>
        /// Starts as an empty list, so ReaderList is non-null unless null is assigned. Adding or
        /// removing readers raises no notification.
        /// </summary>
        private List<ReaderModel> _readerList = new List<ReaderModel>();
        public List<ReaderModel> ReaderList
        {
            get { return _readerList; }
            set
            { _readerList = value; OnPropertyChanged("ReaderList"); }
        }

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
