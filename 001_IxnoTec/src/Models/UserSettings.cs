namespace IxnoTec.Models
{
    /// <summary>
    /// Kept in UserSettings.json through SettingsManager.
    /// </summary>
    public class UserSettings
    {
        public int AutoMarkSoldIntervalSeconds { get; set; } = 60;
    }
}
