/*
 * Downloads a URL with one shared HttpClient and saves the body into the given folder, reporting
 * every outcome as a FileResult rather than throwing: Fail for an empty address or a non-success
 * status, Success with the saved path, and Exception with the message and stack trace for anything
 * that throws.
 */
using SYTANOR.Hosted.Client.Service.FileDownloader.Models;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SYTANOR.Hosted.Client.Service.FileDownloader
{
    /// <summary>
    /// Downloads a file into a folder under the name its URL gives it.
    /// </summary>
    public class FileDownloader : IDisposable
    {
        private readonly HttpClient client = new HttpClient();

        public async Task<FileResult> DownloadFile(string url, string folder)
        {
            if (string.IsNullOrEmpty(url))
            {
                return new FileResult().Fail("No download address was given.");
            }
            try
            {
                using (var response = await client.GetAsync(url))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return new FileResult().Fail($"HTTP Error: {response.StatusCode} - {response.ReasonPhrase}");
                    }
                    var path = Path.Combine(folder, Path.GetFileName(new Uri(url).LocalPath));
                    File.WriteAllBytes(path, await response.Content.ReadAsByteArrayAsync());
                    return new FileResult().Success(path);
                }
            }
            catch (Exception ex)
            {
                return new FileResult().Exception(ex.Message, ex.StackTrace);
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
