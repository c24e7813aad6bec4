using IxnoTec.Models;
using IxnoTec.UserControls;

namespace IxnoTec.ViewModels
{
    /// <summary>
    /// Holds the panels MainWindow swaps into its content. They are built once, so the sync loop
    /// and the readers keep running while another panel is shown.
    /// </summary>
    public class MainViewModel
    {
        public SyncUserControl SyncUserControl { get; }
        public ReaderUserControl ReaderUserControl { get; }
        public AlarmUserControl AlarmUserControl { get; }
        public string AppVersion { get; set; } = "";

        public MainViewModel(AppSettings appSettings)
        {
            SyncUserControl = new SyncUserControl();
            ReaderUserControl = new ReaderUserControl();
            AlarmUserControl = new AlarmUserControl();
        }
    }
}
