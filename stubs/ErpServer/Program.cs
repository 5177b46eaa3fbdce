// Stand-in for the ERP server's web services: a plain HTTP listener on 127.0.0.1 that answers the
// client's SOAP calls on /{Instance}/WS/{Company}/Page/{Page} and /{Instance}/WS/{Company}/Codeunit/{Name}
// from a data folder, and writes the client's changes back to that folder.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ErpServer
{
    /// <summary>
    /// Main takes a port and a data folder (exit code 2 otherwise), then hands each accepted
    /// request to Handle on a pool task until the listener throws. Handle reads the UTF-8 body and
    /// answers 401 with one WWW-Authenticate header per challenge line when authentication fails,
    /// else writes SoapService's result; any exception becomes a 500 SOAP fault.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: ErpServer <port> <data folder>");
                return 2;
            }

            var store = new DataStore(Path.GetFullPath(args[1]));
            var service = new SoapService(store);
            var auth = new Authenticator(store);

            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("ERP stand-in listening on http://127.0.0.1:{0}/{1}/WS/{2}/ (data: {3})",
                port, store.Instance, store.Company, store.Folder);

            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    break;
                }
                Task.Run(() => Handle(context, auth, service));
            }
            return 0;
        }

        private static void Handle(HttpListenerContext context, Authenticator auth, SoapService service)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                string user;
                string challenge;
                if (!auth.Authenticate(request, out user, out challenge))
                {
                    Log(request, 401, null);
                    response.StatusCode = 401;
                    foreach (var header in challenge.Split('\n'))
                    {
                        response.AppendHeader("WWW-Authenticate", header);
                    }
                    Write(response, "text/html; charset=utf-8", "<html><body>401 Unauthorized</body></html>");
                    return;
                }

                var result = service.Handle(request.HttpMethod, request.Url.AbsolutePath, body, user);
                Log(request, result.Status, result.Method);
                response.StatusCode = result.Status;
                Write(response, result.ContentType, result.Body);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    response.StatusCode = 500;
                    Write(response, "text/xml; charset=utf-8", SoapService.Fault(ex.Message));
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.OutputStream.Close();
        }

        private static void Log(HttpListenerRequest request, int status, string method)
        {
            Console.WriteLine("{0:HH:mm:ss} {1} {2} {3} -> {4}", DateTime.Now, request.HttpMethod, request.Url.AbsolutePath, method, status);
        }
    }
}
