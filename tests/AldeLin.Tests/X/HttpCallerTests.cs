/*
 * Runs the core's AldeLinServiceCaller against an HttpListener on a free loopback port, served by
 * a background task. For each request the server reads the body, answers 401 with a Basic
 * challenge unless the Authorization header carries u and pw, and otherwise records the SOAPAction
 * and body and returns a fixed SOAP result. Call builds the POST with a given password, and the
 * tests check the answer and what arrived, or that a wrong password comes back as
 * InvalidCredentialsException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AldeLin.Login;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using Xunit;

namespace AldeLin.Tests.X
{
    /// <summary>
    /// The core's SOAP caller over the Xamarin layer's HttpCaller, against a listener on 127.0.0.1
    /// that accepts the user "u" with the password "pw".
    /// </summary>
    public class HttpCallerTests : IDisposable
    {
        private readonly HttpListener _Server = new HttpListener();
        private readonly string _Url;
        private string _ReceivedSoapAction;
        private string _ReceivedBody;

        public HttpCallerTests()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // HttpListener prefixes must end with '/', as this one does.
            _Url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();

            _Server.Prefixes.Add(_Url);
            // The listener's own Basic check answers 401 before the body is read, which leaves the
            // body on a kept-alive connection; the header is checked here after reading it instead.
            _Server.AuthenticationSchemes = AuthenticationSchemes.Anonymous;
            _Server.Start();
            // Serve blocks in GetContext, so it runs on the thread pool and the constructor
            // returns.
            Task.Run(Serve);
            PlatformX.Create();
        }

        private void Serve()
        {
            while (_Server.IsListening)
            {
                HttpListenerContext context;
                // The loop ends when GetContext fails with HttpListenerException, as it does once
                // the listener stops.
                try { context = _Server.GetContext(); } catch (HttpListenerException) { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // The expected header is "Basic " plus the Base64 of the UTF-8 bytes of "u:pw".
                if (context.Request.Headers["Authorization"] != "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:pw")))
                {
                    context.Response.StatusCode = 401;
                    // KeepAlive false asks the client to close the connection after the 401.
                    context.Response.KeepAlive = false;
                    context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"erp\"");
                    context.Response.Close();
                    continue;
                }
                // Written on the server thread and read by the test after Call returns.
                _ReceivedSoapAction = context.Request.Headers["SOAPAction"];
                _ReceivedBody = body;
                // The same answer is sent whatever the SOAP action.
                byte[] answer = Encoding.UTF8.GetBytes("<Envelope><Body><GetSchemaID_Result><return_value>7</return_value></GetSchemaID_Result></Body></Envelope>");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        private string Call(string password)
        {
            var loginConfig = new LoginConfiguration { Username = "u", Password = password, Domain = "" };
            var par = new ServiceCallerParam(ServerCallType.Normal, new HttpCallParams
            {
                UrlOri = _Url + "WS/ACME/Codeunit/AldeLinFunctions",
                UrlOriWithoutTenant = _Url + "WS/ACME/Codeunit/AldeLinFunctions",
                MethodType = HttpMethodType.POST,
                HeaderParams = new Dictionary<string, string>
                {
                    { "Content-Type", "text/xml;charset=utf-8" },
                    { "SOAPAction", "urn:microsoft-dynamics-schemas/codeunit/AldeLinFunctions:GetSchemaID" }
                },
                ContentText = "<Envelope><Body><GetSchemaID/></Body></Envelope>"
            });
            // ConvertWebExceptionReal is passed as the web exception converter; the wrong-password
            // test expects the 401 to surface as InvalidCredentialsException through this call.
            return new AldeLinServiceCaller(loginConfig).CallWebService(par, false, null, SOAPCaller.ConvertWebExceptionReal, false);
        }

        [Fact]
        public void PostsTheSoapCallAndReturnsTheServersAnswer()
        {
            string answer = Call("pw");

            Assert.Contains("<return_value>7</return_value>", answer);
            Assert.Equal("urn:microsoft-dynamics-schemas/codeunit/AldeLinFunctions:GetSchemaID", _ReceivedSoapAction);
            Assert.Equal("<Envelope><Body><GetSchemaID/></Body></Envelope>", _ReceivedBody);
        }

        [Fact]
        public void AnUnauthorizedAnswerIsTheCredentialsError()
        {
            Assert.Throws<InvalidCredentialsException>(() => Call("wrong"));
        }

        public void Dispose()
        {
            // Stopping the listener ends Serve's loop.
            _Server.Stop();
        }
    }
}
