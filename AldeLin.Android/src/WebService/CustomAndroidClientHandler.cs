/*
 * Supplies an Android HTTP handler whose TLS socket factory is built once from the device CA store
 * and then reused for later connections. The factory uses TLSv1.2 and wraps the first trust
 * manager from that store in a delegating trust manager. Hostname checks go to the platform's
 * default verifier.
 */
using System;
using Android.Runtime;
using Java.Lang;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using Xamarin.Android.Net;

namespace AldeLin.WebService
{
    public class CustomAndroidClientHandler : AndroidClientHandler
    {
        /// <summary>
        /// Built by the first ConfigureCustomSSLSocketFactory call and returned unchanged to every
        /// later connection.
        /// </summary>
        private SSLSocketFactory _SSLSocketFactory;

        protected override SSLSocketFactory ConfigureCustomSSLSocketFactory(HttpsURLConnection connection)
        {
            if (_SSLSocketFactory != null)
            {
                return _SSLSocketFactory;
            }
            var keyStore = KeyStore.GetInstance("AndroidCAStore");
            // Loading with a null stream and password fills the store from the device's installed
            // CA certificates.
            keyStore.Load(null, null);
            var trustFactory = TrustManagerFactory.GetInstance(TrustManagerFactory.DefaultAlgorithm);
            trustFactory.Init(keyStore);
            var trustManagers = trustFactory.GetTrustManagers();
            // Thrown before anything is cached, so a later call builds the factory again.
            if (trustManagers.Length == 0)
            {
                throw new NoSuchAlgorithmException("no trust manager found");
            }
            // JavaCast is needed because the array holds the Java-side ITrustManager interface,
            // not the X509 subtype.
            IX509TrustManager standardTrustManager = trustManagers[0].JavaCast<IX509TrustManager>();
            SSLContext sslCtx = SSLContext.GetInstance("TLSv1.2");
            // Null key managers means no client certificate is offered, and null randomness lets
            // the platform choose its default source.
            sslCtx.Init(null, new ITrustManager[] { new EasyX509TrustManager(standardTrustManager) }, null);
            _SSLSocketFactory = sslCtx.SocketFactory;
            return _SSLSocketFactory;
        }

        protected override IHostnameVerifier GetSSLHostnameVerifier(HttpsURLConnection connection)
        {
            return new CustomHostNameVerifier();
        }
    }

    public class CustomHostNameVerifier : Java.Lang.Object, IHostnameVerifier
    {
        /// <summary>
        /// Passes the check straight to the platform default, so results match an unmodified
        /// connection.
        /// </summary>
        public bool Verify(string hostname, ISSLSession session)
        {
            return HttpsURLConnection.DefaultHostnameVerifier.Verify(hostname, session);
        }
    }

    /// <summary>
    /// Passes every trust check and the issuer list to the wrapped manager, so it accepts exactly
    /// what that manager accepts.
    /// </summary>
    public class EasyX509TrustManager : Java.Lang.Object, IX509TrustManager
    {
        private IX509TrustManager _StandardTrustManager = null;

        public EasyX509TrustManager(IX509TrustManager trustmanager)
        {
            _StandardTrustManager = trustmanager;
        }
        public void CheckClientTrusted(X509Certificate[] certificates, string authType)
        {
            _StandardTrustManager.CheckClientTrusted(certificates, authType);
        }

        public void CheckServerTrusted(X509Certificate[] certificates, string authType)
        {
            _StandardTrustManager.CheckServerTrusted(certificates, authType);
        }

        public X509Certificate[] GetAcceptedIssuers()
        {
            return _StandardTrustManager.GetAcceptedIssuers();
        }
    }
}
