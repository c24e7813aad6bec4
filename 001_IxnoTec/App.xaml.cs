using System.Windows;

namespace IxnoTec
{
    /// <summary>
    /// Starts LoginWindow (StartupUri).
    /// </summary>
    public partial class App : Application
    {
    }
}
