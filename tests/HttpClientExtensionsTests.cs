/*
 * Tests the download extension against a minimal HTTP server run on a loopback TcpListener. The
 * first test reads the request headers up to the blank line, answers with a fixed body, and
 * expects the target file, which already holds 500 bytes, to end up with exactly the served bytes.
 * The second test frees a port before the request so nothing listens there, and expects an
 * HttpRequestException with no file created.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// The download that the content update stores every file with, against a server on 127.0.0.1.
/// </summary>
public sealed class HttpClientExtensionsTests
{
    [Fact]
    public async Task DownloadWritesTheServedBytesOverALongerFile()
    {
        byte[] body = Encoding.UTF8.GetBytes("1.0.0\n1.1.0 /Monitor/en/index.html\n");
        // Port 0 lets the system choose a free port, which is read back from LocalEndpoint to
        // build the request URL.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task serve = Task.Run(async () =>
        {
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            using (NetworkStream stream = client.GetStream())
            {
                var request = new StreamReader(stream, Encoding.ASCII);
                // The headers end at the empty line; a null at the end of the stream also stops
                // the loop.
                while (!string.IsNullOrEmpty(await request.ReadLineAsync()))
                {
                }

                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                await stream.WriteAsync(head, 0, head.Length);
                await stream.WriteAsync(body, 0, body.Length);
            }
        });
        string file = Path.GetTempFileName();
        // The old content is longer than the 36-byte body, so any leftover bytes would show up in
        // the comparison below.
        File.WriteAllText(file, new string('x', 500));

        try
        {
            using (var client = new HttpClient())
            {
                await client.DownloadToFileAsync(new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/versions.cfg"), file);
            }

            // Awaiting the server task raises any exception it hit.
            await serve;
            Assert.Equal(body, File.ReadAllBytes(file));
        }
        finally
        {
            listener.Stop();
            File.Delete(file);
        }
    }

    [Fact]
    public async Task DownloadFromAPortWhereNothingListensThrows()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // Stopping frees the port, so the request finds nothing listening there.
        listener.Stop();
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        using (var client = new HttpClient())
        {
            await Assert.ThrowsAsync<HttpRequestException>(() => client.DownloadToFileAsync(new Uri("http://127.0.0.1:" + port + "/versions.cfg"), file));
        }

        Assert.False(File.Exists(file));
    }
}
