/*
 * Stand-in for the maker's config service, serving one folder on 127.0.0.1:
 *   /pull/record/getAliDownloadInfo?bucketName=B&filePath=P answers {"data":"<address of B/P>"}
 *   when the file <folder>/B/P exists, and 404 when it does not;
 *   /files/B/P serves that file.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ConfigService
{
    public class ConfigServiceServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _root;
        private readonly string _address;

        public ConfigServiceServer(int port, string root)
        {
            _root = Path.GetFullPath(root);
            _address = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(_address);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string relativePath = null;
            bool isInfo = request.Url.AbsolutePath == "/pull/record/getAliDownloadInfo";
            if (isInfo)
                relativePath = request.QueryString["bucketName"] + "/" + request.QueryString["filePath"];
            else if (request.Url.AbsolutePath.StartsWith("/files/"))
                relativePath = Uri.UnescapeDataString(request.Url.AbsolutePath.Substring("/files/".Length));

            var filePath = relativePath == null ? null : Path.Combine(_root, relativePath);
            if (filePath == null || !File.Exists(filePath))
            {
                response.StatusCode = 404;
                return;
            }

            var body = isInfo
                ? Encoding.UTF8.GetBytes("{\"data\":\"" + _address + "files/" + relativePath + "\"}")
                : File.ReadAllBytes(filePath);
            response.ContentType = isInfo ? "application/json" : "application/octet-stream";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
