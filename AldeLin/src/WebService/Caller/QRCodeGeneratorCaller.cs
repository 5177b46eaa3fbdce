/*
 * Turns a login configuration into a QR code PNG by posting it as form data to a QR code web
 * service and streaming the response into a file. GetQRCode strips sensitive data from a copy,
 * wraps it in an import XML, clears earlier QRLogin files, then calls CallQRCodeUrl, first over
 * HTTPS and, if that throws, over plain HTTP. The caller gets back the generated file name.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AldeLin.Utils;
using AldeLin.Login;

namespace AldeLin.WebService.Caller
{
    public static class QRCodeGeneratorCaller
    {
        private static int TIMEOUT = 30;
        private const string QRCODE_URL = "http://api.qrserver.com/v1/create-qr-code/";
        private const string QRCODE_URL_SSL = "https://api.qrserver.com/v1/create-qr-code/";
        private const string QRCODE_FILENAME = "QRLogin_{0}.png";
        // The setting ALDELIN_QRCODE_URL (environment variable) points both calls at another QR code service.
        private static readonly string QRCODE_URL_SETTING = Environment.GetEnvironmentVariable("ALDELIN_QRCODE_URL");

        /// <returns>Filename of QR Code with PNG extension in app special folder</returns>
        public static string GetQRCode(LoginConfiguration config)
        {
            var loginConfigForOutput = config.Copy();
            // ! <SENSITIVE DATA REMOVED>
            loginConfigForOutput.RemoveSensitveData();
            //    ! </SENSITIVE DATA REMOVED>
            var inputXml = new ImportedLoginConfigurationsXml();
            inputXml.LoginConfiguration.Add(loginConfigForOutput);
            // Every file matching QRLogin* is deleted before a new one is written, so older codes
            // do not pile up in the folder.
            MNPlatform.Inst.SystemFileHelper.DeleteFiles("", "QRLogin*");
            // A new GUID on each call, giving QRLogin_<guid>.png, keeps file names from colliding.
            var fileName = string.Format(QRCODE_FILENAME, Guid.NewGuid().ToString());

            try
            {
                CallQRCodeUrl(QRCODE_URL_SETTING ?? QRCODE_URL_SSL, inputXml.ReadAsString(), fileName);
            }
            catch (Exception ex)
            {
                // Any failure of the HTTPS call is logged and retried once over HTTP. When the
                // setting is present, both attempts go to that same URL, and a second failure
                // propagates to the caller.
                Trace.LogError(ex);

                // Fallback to call non-ssl url
                CallQRCodeUrl(QRCODE_URL_SETTING ?? QRCODE_URL, inputXml.ReadAsString(), fileName);
            }

            


            return fileName;
        }

        /// <summary>
        /// Execute request to passed QR code api url
        /// </summary>
        private static void CallQRCodeUrl(string url, string loginConfig, string qrCodeFilePath)
        {
            using (Stream responseStream = MNPlatform.Inst.HttpCaller.CallParamsReaderSimple(new HttpCallParams()
            {
                Url = url,
                MethodType = HttpMethodType.POST,
                HeaderParams = new Dictionary<string, string> {
                        { "Content-Type", "application/x-www-form-urlencoded" }
                    },
                ContentParams = new Dictionary<string, string> {
                        { "data", loginConfig },
                        { "size", "500x500" }
                    },
                Timeout = TIMEOUT
            }).BaseStream)
            using (var outputStream = MNPlatform.Inst.SystemFileHelper.OpenFile(qrCodeFilePath, MNFileAccess.WriteNew))
            {               
                const int length = 8192;
                var buffer = new byte[length];
                int bytesCopied;
                // The loop copies in 8192-byte chunks until Read returns 0 at the end of the
                // stream, and each write uses only the bytes actually read.
                while ((bytesCopied = responseStream.Read(buffer, 0, length)) > 0)
                {
                    outputStream.Write(buffer, 0, bytesCopied);
                }
            }
        }
    }
}
