/*
 * Builds and sends SOAP requests over HTTP POST. CreateWebRequest sets the SOAP headers, optional
 * credentials, a proxy taken from app settings and a timeout. CallWebRequestReader writes the
 * envelope as UTF-8, logs it and returns a reader over the response. CallWebRequest reads that
 * whole response into a string and disposes the reader.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using AldeLin.Utils;

namespace AldeLin.WebService.Caller
{
    public static class WebRequestHelper
    {
        public static HttpWebRequest CreateWebRequest(string url, string action, NTLMCredential credential, bool preAuthenticate, string proxySetting, int timeout)
        {
            HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(url);
            if (credential != null)
            {
                CredentialCache credentialCache = new CredentialCache();
                // The same credentials are registered for NTLM, Basic and Digest, so whichever of
                // these schemes the server asks for can be answered.
                credentialCache.Add(new Uri(url), "NTLM", new NetworkCredential(credential.UserName, credential.Password, credential.Domain));
                credentialCache.Add(new Uri(url), "BASIC", new NetworkCredential(credential.UserName, credential.Password, credential.Domain));
                credentialCache.Add(new Uri(url), "DIGEST", new NetworkCredential(credential.UserName, credential.Password, credential.Domain));
                webrequest.Credentials = credentialCache;
            }
            webrequest.Headers["SOAPAction"] = action;
            webrequest.ContentType = "text/xml;charset=\"utf-8\"";
            webrequest.Accept = "text/xml";
            webrequest.Method = "POST";
            webrequest.AllowWriteStreamBuffering = true;
            // proxySetting is a key into AppSettings. A missing settings object or an empty value
            // means no proxy, "System" keeps the platform default, and any other value is used as
            // the proxy URI.
            string proxyUri = AppSettings.Settings != null ? AppSettings.Settings[proxySetting] : null;
            if (string.IsNullOrEmpty(proxyUri))
            {
                webrequest.Proxy = null;
            }
            else if (proxyUri != "System")
            { // proxyUri == System is handled by the default setting (None on CE, IEProxy on DOT)
                webrequest.Proxy = new WebProxy(proxyUri);
            }
            if (preAuthenticate)
            {
                webrequest.PreAuthenticate = true;
            }
            // The timeout is given in seconds, so 30 becomes 30000 milliseconds.
            webrequest.Timeout = timeout * 1000; // in miliseconds
            return webrequest;
        }

        public static string CallWebRequest(this HttpWebRequest webRequest, string envelope)
        {
            using (StreamReader responseStreamReader = CallWebRequestReader(webRequest, envelope))
            { // this is required for PreAuthentication to work properly
                // The whole response is read before the reader is disposed, which closes the
                // response stream.
                string returnvalue = responseStreamReader.ReadToEnd();

                return returnvalue;
            }
        }

        public static StreamReader CallWebRequestReader(this HttpWebRequest webRequest, string envelope)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            byte[] requestBytes = encoding.GetBytes(envelope);

            using (Stream requestStream = webRequest.GetRequestStream())
            {
                requestStream.Write(requestBytes, 0, requestBytes.Length);
            }

            Trace.LogDebug("Soap sent: " + envelope);

            // The response is not disposed here. The caller owns the returned reader and must
            // dispose it to release the response.
            Stream responseStream = webRequest.GetResponse().GetResponseStream();

            // this is required for PreAuthentication to work properly
            StreamReader responseStreamReader = new StreamReader(responseStream, Encoding.UTF8);

            return responseStreamReader;
        }
    }
}
