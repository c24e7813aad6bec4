/*
 * Extension method on HttpClient that streams the response body of uri into a local file, creating
 * FileName or overwriting it.
 */
using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.IO;

namespace IxnoTec.Helpers
{
    public static class HttpClientUtils
    {
        public static async Task DownloadFileTaskAsync(this HttpClient client, Uri uri, string FileName)
        {
            using (var s = await client.GetStreamAsync(uri))
            {
                using (var fs = new FileStream(FileName, FileMode.Create))
                {
                    // If the copy fails midway, the partially written file stays on disk.
                    await s.CopyToAsync(fs);
                }
            }
        }
    }
}
