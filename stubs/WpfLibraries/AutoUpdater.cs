// Stand-in for AutoUpdater.NET (AutoUpdaterDotNET), which no registry here serves: downloads the
// update at DownloadURL to a temporary file and starts it.
using System.Diagnostics;
using System.IO;
using System.Net.Http;

namespace AutoUpdaterDotNET
{
    public class UpdateInfoEventArgs : EventArgs
    {
        public string? DownloadURL { get; set; }
    }

    public static class AutoUpdater
    {
        /// <summary>True when the file was downloaded and started, false otherwise.</summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            try
            {
                var uri = new Uri(args.DownloadURL!);
                var fileName = Path.Combine(Path.GetTempPath(), Path.GetFileName(uri.LocalPath));
                using (var client = new HttpClient())
                {
                    File.WriteAllBytes(fileName, client.GetByteArrayAsync(uri).GetAwaiter().GetResult());
                }
                Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
