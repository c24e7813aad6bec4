/*
 * Keeps the time of the last sync for the sync panel's binding. Each assignment raises
 * PropertyChanged, so the bound view refreshes.
 */
using System.ComponentModel;

namespace IxnoTec.ViewModels
{
    public class SyncUserControlViewModel : INotifyPropertyChanged
    {
        private DateTime? _syncTime;
        /// <summary>
        /// The last completed sync, shown by the panel.
        /// </summary>
        public DateTime? SyncTime
        {
            get { return _syncTime; }
            // Raises the event on every set, even when the value is unchanged.
            set { _syncTime = value; OnPropertyChanged("SyncTime"); }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
