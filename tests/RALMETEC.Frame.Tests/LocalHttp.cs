/*
 * The constructor finds a free loopback port with a short-lived TcpListener, registers it as the
 * HttpListener prefix and starts the serving loop in the background. Requests are served one at a
 * time. Dispose closes the listener, which makes the pending GetContextAsync throw and ends the
 * loop. Files may be changed while serving, and UpdateFixture does this between checks.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RALMETEC.Frame.Tests
{
    /// <summary>HttpListener on 127.0.0.1: GET serves Files by path, POST echoes "content type|body"</summary>
    public sealed class LocalHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
        public string Url { get; }

        public LocalHttp()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped so the HttpListener can
            // bind to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // The body is read for every request, including GET requests, before the answer is
                // chosen.
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                string answer = ctx.Request.HttpMethod == "POST" ? ctx.Request.ContentType + "|" + body
                    : Files.GetValueOrDefault(ctx.Request.Url.AbsolutePath.TrimStart('/'));
                if (answer == null)
                {
                    ctx.Response.StatusCode = 404;
                }
                else
                {
                    ctx.Response.OutputStream.Write(Encoding.UTF8.GetBytes(answer));
                }
                // Closing the response sends it and frees the connection before the loop waits for
                // the next request.
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
