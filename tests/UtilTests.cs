/*
 * Runs Util.UploadLogo against a local HttpListener that answers every request with one fixed
 * status and keeps only the last request and its body. Each test builds a Util through Filled,
 * whose Url ends in the "{0}/logo" placeholder; the expected path /empresas/101/logo shows the
 * company id filling it. Tests check the method, path, headers and multipart body of a good
 * upload, the LastError text for a refused status, for each missing value and for an unreadable
 * file, and errors when sending. The static constructor writes one temporary logo that every test
 * shares.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BridaVan.eNotas;
using Xunit;

public class UtilTests
{
    // Stands for the invoicing API: answers every request on 127.0.0.1 with one status and keeps the last one.
    sealed class Server : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public HttpListenerRequest Request;
        public byte[] Body;

        public Server(int status)
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped so
            // HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/empresas/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        // Once Dispose closes the listener, GetContext throws and the empty catch
                        // ends the loop.
                        var context = listener.GetContext();
                        var body = new MemoryStream();
                        context.Request.InputStream.CopyTo(body);
                        // Body stays null until a request arrives, so a null Body means nothing
                        // reached the server.
                        Body = body.ToArray();
                        Request = context.Request;
                        context.Response.StatusCode = status;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            });
        }

        public void Dispose() { listener.Close(); }
    }

    static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
    /// <summary>
    /// Holds all 256 byte values, and Latin1 maps each byte to exactly one char, so the string
    /// comparison of the body checks every byte.
    /// </summary>
    static readonly byte[] Logo = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
    static readonly string LogoPath = Path.GetTempFileName();

    static UtilTests() { File.WriteAllBytes(LogoPath, Logo); }

    static Util Filled(string url)
    {
        return new Util { EmpresaId = "101", APIKey = "chave-101", Url = url + "{0}/logo", Logotipo = LogoPath };
    }

    [Fact]
    public void UploadLogoPostsTheFileToTheCompanyUrl()
    {
        using (var server = new Server(200))
        {
            var util = Filled(server.Url);
            Assert.True(util.UploadLogo(), util.LastError);
            Assert.Equal("POST", server.Request.HttpMethod);
            Assert.Equal("/empresas/101/logo", server.Request.Url.AbsolutePath);
            Assert.Equal("chave-101", server.Request.Headers["Authorization"]);
            Assert.Equal("application/json", server.Request.Headers["Accept"]);
            string body = Latin1.GetString(server.Body);
            // The boundary is read back from the body's first line, because the test cannot know
            // it beforehand.
            string boundary = body.Substring(0, body.IndexOf("\r\n"));
            Assert.Equal(boundary + "\r\nContent-Disposition: form-data; filename=101.png; name=logotipo\r\n\r\n"
                + Latin1.GetString(Logo) + "\r\n" + boundary + "--\r\n", body);
        }
    }

    [Fact]
    public void RefusedUploadReportsTheStatus()
    {
        using (var server = new Server(401))
        {
            var util = Filled(server.Url);
            Assert.False(util.UploadLogo());
            Assert.Equal("401 - Unauthorized", util.LastError);
        }
    }

    [Theory]
    [InlineData(0, " ", "Id da empresa não informado!")]
    [InlineData(1, "", "API Key não informado !")]
    [InlineData(2, "  ", "Url da API não informado!")]
    [InlineData(3, "", "Arquivo de logotipo não informado!")]
    [InlineData(3, "/nao/existe/logo.png", "Arquivo de logotipo não existe!")]
    public void ChecksBeforeSendingStopAtTheFirstMissingValue(int field, string value, string message)
    {
        using (var server = new Server(200))
        {
            var util = Filled(server.Url);
            var values = new[] { util.EmpresaId, util.APIKey, util.Url, util.Logotipo };
            // Replaces just one of the four values and rebuilds the Util, so each case tests a
            // single missing or bad field.
            values[field] = value;
            util = new Util { EmpresaId = values[0], APIKey = values[1], Url = values[2], Logotipo = values[3] };
            Assert.False(util.UploadLogo());
            Assert.Equal(message, util.LastError);
            Assert.Null(server.Body);
        }
    }

    [Fact]
    public void UnreadableLogoLandsInLastError()
    {
        using (var server = new Server(200))
        using (new FileStream(LogoPath, FileMode.Open, FileAccess.Read, FileShare.None))
        {
            var util = Filled(server.Url);
            Assert.False(util.UploadLogo());
            Assert.NotEqual("", util.LastError);
            Assert.Null(server.Body);
        }
    }

    [Fact]
    public void SendingErrorsLandInLastError()
    {
        var closed = new Server(200);
        closed.Dispose();
        // The first URL points at a closed port; the second adds a stray brace ahead of the {0}
        // placeholder.
        foreach (string url in new[] { closed.Url, closed.Url + "{" })
        {
            var util = Filled(url);
            Assert.False(util.UploadLogo());
            Assert.NotEqual("", util.LastError);
        }
    }
}
