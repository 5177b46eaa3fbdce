// Stand-in for Javax.Net.Ssl, Java.Security(.Cert) and Java.Net.Socket (part of Mono.Android), and for
// Xamarin.Android.Net.AndroidClientHandler: the handler is an HttpClientHandler whose server-certificate check asks the
// trust manager and hostname verifier that a derived handler supplies (ConfigureCustomSSLSocketFactory,
// GetSSLHostnameVerifier); the system trust store is the host's (.NET's chain check).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using Android.Runtime;

namespace Java.Security.Cert
{
    public class X509Certificate : Java.Lang.Object
    {
        public X509Certificate(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate) { Certificate = certificate; }
        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; }
    }

    public class CertificateException : Java.Lang.Exception
    {
        public CertificateException(string message) : base(message) { }
    }
}

namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
        KeyStore(string type) { Type = type; }
        public string Type { get; }
        public static KeyStore GetInstance(string type) => new KeyStore(type);
        /// <summary>
        /// Both overloads ignore their arguments, so no certificates are loaded, unlike Java's
        /// KeyStore.load.
        /// </summary>
        public void Load(Java.IO.ISerializable param) { }
        public void Load(System.IO.Stream stream, char[] password) { }
    }

    public class NoSuchAlgorithmException : GeneralSecurityException
    {
        public NoSuchAlgorithmException() { }
        public NoSuchAlgorithmException(string message) : base(message) { }
    }

    public class GeneralSecurityException : Java.Lang.Exception
    {
        public GeneralSecurityException() { }
        public GeneralSecurityException(string message) : base(message) { }
    }

    public class KeyStoreException : GeneralSecurityException
    {
        public KeyStoreException(string message) : base(message) { }
    }
}

namespace Javax.Net.Ssl
{
    using Java.Security.Cert;

    public interface ITrustManager : IJavaObject
    {
    }

    public interface IX509TrustManager : ITrustManager
    {
        void CheckClientTrusted(X509Certificate[] chain, string authType);
        void CheckServerTrusted(X509Certificate[] chain, string authType);
        X509Certificate[] GetAcceptedIssuers();
    }

    public interface ISSLSession : IJavaObject
    {
        string PeerHost { get; }
    }

    public interface IHostnameVerifier : IJavaObject
    {
        bool Verify(string hostname, ISSLSession session);
    }

    /// <summary>The platform's trust manager: .NET's chain and name check result, which the handler hands it.</summary>
    sealed class SystemTrustManager : Java.Lang.Object, IX509TrustManager
    {
        [ThreadStatic] internal static SslPolicyErrors Errors;

        public void CheckClientTrusted(X509Certificate[] chain, string authType) { }

        public void CheckServerTrusted(X509Certificate[] chain, string authType)
        {
            if ((Errors & (SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0)
                throw new CertificateException("Trust anchor for certification path not found.");
        }

        /// <summary>
        /// Empty here, where the platform trust manager returns the system's trusted CA
        /// certificates.
        /// </summary>
        public X509Certificate[] GetAcceptedIssuers() => new X509Certificate[0];
    }

    sealed class SystemHostnameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        public bool Verify(string hostname, ISSLSession session) => (SystemTrustManager.Errors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0;
    }

    public class TrustManagerFactory : Java.Lang.Object
    {
        public static string DefaultAlgorithm => "PKIX";
        /// <summary>
        /// The algorithm is ignored, where Java throws NoSuchAlgorithmException for one it does not
        /// know.
        /// </summary>
        public static TrustManagerFactory GetInstance(string algorithm) => new TrustManagerFactory();
        /// <summary>
        /// The key store is ignored: GetTrustManagers always yields the system trust manager, where
        /// Java's factory builds managers that trust the given store.
        /// </summary>
        public void Init(Java.Security.KeyStore keyStore) { }
        public ITrustManager[] GetTrustManagers() => new ITrustManager[] { new SystemTrustManager() };
    }

    public class SSLContext : Java.Lang.Object
    {
        SSLContext(string protocol) { Protocol = protocol; }
        public string Protocol { get; }
        internal ITrustManager[] TrustManagers { get; private set; }
        public static SSLContext GetInstance(string protocol) => new SSLContext(protocol);
        /// <summary>
        /// Only the trust managers are kept; the key managers and the random source are ignored, so
        /// no client certificate is presented.
        /// </summary>
        public void Init(IJavaObject[] keyManagers, ITrustManager[] trustManagers, Java.Lang.Object random) => TrustManagers = trustManagers;
        public SSLSocketFactory SocketFactory => new SSLSocketFactory(this);
    }

    public class SSLSocketFactory : Java.Lang.Object
    {
        internal SSLSocketFactory(SSLContext context) { Context = context; }
        internal SSLContext Context { get; }
    }

    public class HttpsURLConnection : Java.Lang.Object
    {
        internal HttpsURLConnection(Uri url) { Url = url; }
        public Uri Url { get; }
        public static IHostnameVerifier DefaultHostnameVerifier { get; } = new SystemHostnameVerifier();
    }

    sealed class Session : Java.Lang.Object, ISSLSession
    {
        public Session(string host) { PeerHost = host; }
        public string PeerHost { get; }
    }

    public class SSLHandshakeException : Java.IO.IOException
    {
        public SSLHandshakeException(string message) : base(message) { }
    }
}

namespace Xamarin.Android.Net
{
    using Javax.Net.Ssl;

    public class AndroidClientHandler : HttpClientHandler
    {
        public AndroidClientHandler()
        {
            ServerCertificateCustomValidationCallback = Validate;
        }

        protected virtual SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection) => null;

        protected virtual IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection) => null;

        bool Validate(HttpRequestMessage request, System.Security.Cryptography.X509Certificates.X509Certificate2 certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors errors)
        {
            SystemTrustManager.Errors = errors;
            var connection = new HttpsURLConnection(request.RequestUri);
            SSLSocketFactory factory = ConfigureCustomSSLSocketFactory(connection);
            var certificates = new List<Java.Security.Cert.X509Certificate>();
            if (chain != null)
                foreach (var element in chain.ChainElements)
                    certificates.Add(new Java.Security.Cert.X509Certificate(element.Certificate));
            else if (certificate != null)
                certificates.Add(new Java.Security.Cert.X509Certificate(certificate));
            try
            {
                ITrustManager[] managers = factory?.Context.TrustManagers ?? new TrustManagerFactory().GetTrustManagers();
                foreach (ITrustManager m in managers)
                    (m as IX509TrustManager)?.CheckServerTrusted(certificates.ToArray(), "RSA");
            }
            catch (Java.Security.Cert.CertificateException)
            {
                return false;
            }
            IHostnameVerifier verifier = GetSSLHostnameVerifier(connection) ?? HttpsURLConnection.DefaultHostnameVerifier;
            return verifier.Verify(request.RequestUri.Host, new Session(request.RequestUri.Host));
        }
    }
}

namespace Java.Net
{
    /// <summary>A TCP socket (connected on creation).</summary>
    public class Socket : Java.Lang.Object
    {
        readonly System.Net.Sockets.TcpClient client;

        public Socket(string host, int port)
        {
            try
            {
                client = new System.Net.Sockets.TcpClient(host, port);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                throw new ConnectException(e.Message);
            }
        }

        public System.IO.Stream OutputStream => client.GetStream();
        public System.IO.Stream InputStream => client.GetStream();
        public bool IsConnected => client.Connected;
        public void Close() => client.Dispose();
        protected override void Dispose(bool disposing) { if (disposing) client.Dispose(); base.Dispose(disposing); }
    }

    public class ConnectException : Java.IO.IOException
    {
        public ConnectException(string message) : base(message) { }
    }
}

namespace Android.Runtime
{
    public static class JavaObjectExtensions
    {
        /// <summary>
        /// Only a managed type test. Mono.Android's JavaCast checks the Java object's class and can
        /// return a new peer of the target type.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject => instance as TResult ?? throw new InvalidCastException();
    }
}
