using IxnoTec.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Data;

namespace IxnoTec.ViewModels
{
    public class ReaderUserControlViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<RfidStationModel> StationList { get; } = new ObservableCollection<RfidStationModel>();

        /// <summary>
        /// Also the lock object of the timers that read and clear it.
        /// </summary>
        public ObservableCollection<TagModel> TagList { get; } = new ObservableCollection<TagModel>();

        /// <summary>
        /// The view over TagList that the tree selection filters and the list shows.
        /// </summary>
        public ICollectionView View { get; }

        private string _textColor = "#000000";
        public string TextColor
        {
            get { return _textColor; }
            set { _textColor = value; OnPropertyChanged("TextColor"); }
        }

        public ReaderUserControlViewModel()
        {
            View = CollectionViewSource.GetDefaultView(TagList);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
