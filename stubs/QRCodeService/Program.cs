// Stand-in for the outside QR code service (create-qr-code) that QRCodeGeneratorCaller posts to: on
// 127.0.0.1:<port> it takes the form fields data (the text to encode) and size (WIDTHxHEIGHT) of a POST and
// answers the QR code of the text as a PNG image, made with ZXing.Net and encoded with SkiaSharp.
// Start: dotnet run --project stubs/QRCodeService -- <port>
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using SkiaSharp;
using ZXing;
using ZXing.QrCode;

namespace QRCodeService
{
    /// <summary>
    /// Serves one request at a time in a single loop: the form body is split into data and size,
    /// size is split at 'x' into width and height, and the PNG is sent back, while any exception,
    /// such as no data or a size without 'x', turns into status 400 with an empty body.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", args.Length > 0 ? args[0] : "8090"));
            listener.Start();
            Console.WriteLine("QR code service on {0}", listener.Prefixes.Count > 0 ? string.Join(" ", listener.Prefixes) : "");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 400;
                    Console.WriteLine("{0} {1} -> 400 {2}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, ex.Message);
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream))
                body = reader.ReadToEnd();
            string data = null, size = "250x250";
            foreach (var pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq < 0)
                    continue;
                string value = WebUtility.UrlDecode(pair.Substring(eq + 1));
                switch (WebUtility.UrlDecode(pair.Substring(0, eq)))
                {
                    case "data": data = value; break;
                    case "size": size = value; break;
                }
            }
            if (string.IsNullOrEmpty(data))
                throw new ArgumentException("no data");
            var wh = size.Split('x');

            byte[] png = MakePng(data, int.Parse(wh[0]), int.Parse(wh[1]));
            context.Response.ContentType = "image/png";
            context.Response.ContentLength64 = png.Length;
            context.Response.OutputStream.Write(png, 0, png.Length);
            Console.WriteLine("{0} {1} data={2} chars size={3} -> 200", context.Request.HttpMethod, context.Request.Url.AbsolutePath, data.Length, size);
        }

        private static byte[] MakePng(string data, int width, int height)
        {
            var writer = new BarcodeWriterPixelData
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = width, Height = height, Margin = 1, CharacterSet = "UTF-8" }
            };
            var pixels = writer.Write(data);
            // ZXing's pixels are BGRA, 4 bytes each
            using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
            {
                Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var encoded = image.Encode(SKEncodedImageFormat.Png, 100))
                    return encoded.ToArray();
            }
        }
    }
}
