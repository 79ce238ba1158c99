using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

public static class HttpClientExtensions
{
    /// <summary>
    /// FileMode.Create truncates any existing file at filePath, so a shorter download leaves no
    /// stale trailing bytes. A network error, an error status or a write error is thrown to the
    /// caller.
    /// </summary>
    public static async Task DownloadToFileAsync(this HttpClient httpClient, Uri url, string filePath)
    {
        using (Stream contentStream = await httpClient.GetStreamAsync(url))
        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
        {
            await contentStream.CopyToAsync(fileStream);
        }
    }
}
