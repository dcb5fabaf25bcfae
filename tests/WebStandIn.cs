using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace mmTests
{
    /// <summary>
    /// Serves the web sites' pages from this machine: an HttpListener set as the default proxy, so
    /// the code's fixed http:// addresses reach it with their original host and path. Pages are
    /// keyed "host/path?query"; a form POST's body stands in for the query. Anything else is 404.
    /// </summary>
    sealed class WebStandIn : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly IWebProxy _previousProxy = WebRequest.DefaultWebProxy;
        readonly Dictionary<string, byte[]> _pages = new Dictionary<string, byte[]>();

        public WebStandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add(string.Format("http://*:{0}/", port));
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public void Page(string key, string html)
        {
            Page(key, Encoding.UTF8.GetBytes(html));
        }

        public void Page(string key, byte[] content)
        {
            lock (_pages)
                _pages[key] = content;
        }

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                var request = ctx.Request;
                var key = request.Url.Host + request.Url.PathAndQuery;
                if (request.HttpMethod == "POST")
                    key += "?" + new StreamReader(request.InputStream).ReadToEnd();
                byte[] content;
                lock (_pages)
                    _pages.TryGetValue(key, out content);
                if (content == null)
                    ctx.Response.StatusCode = 404;
                else
                    ctx.Response.OutputStream.Write(content, 0, content.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _previousProxy;
            _listener.Close();
        }
    }
}
