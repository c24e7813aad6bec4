using IxnoTec.Helpers;
using IxnoTec.Services;
using JsonDataClass.Mongo;
using MongoDB.Driver;
using System.Windows;
using System.Windows.Controls;

namespace IxnoTec.UserControls
{
    /// <summary>
    /// The anti-theft records the store keeps in a_anti_theft_log until the sync posts them,
    /// read again each time the panel is shown.
    /// </summary>
    public partial class AlarmUserControl : UserControl
    {
        public AlarmUserControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var collection = MongoService.database.GetCollection<AntiTheftLogModel>("a_anti_theft_log");
                alarmListView.ItemsSource = collection.AsQueryable().OrderByDescending(x => x.CreatedDate).ToList();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }
        }
    }
}
