// Stand-in for the ERP server's web services: the PDF the server's reports render, here one page of text lines.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace ErpServer
{
    public static class PdfDocument
    {
        /// <summary>A one-page PDF (Helvetica, 11 pt) showing the lines from the top.</summary>
        public static byte[] Write(IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 14 TL 50 800 Td");
            // Lines are neither wrapped nor carried to a second page. Text past the right edge or
            // below the bottom of the 842-point page is cut off, and characters outside Latin-1
            // become '?'.
            foreach (var line in lines)
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            text.Append(" ET");
            var objects = new[]
            {
                "<</Type/Catalog/Pages 2 0 R>>",
                "<</Type/Pages/Kids[3 0 R]/Count 1>>",
                "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Resources<</Font<</F1 4 0 R>>>>/Contents 5 0 R>>",
                "<</Type/Font/Subtype/Type1/BaseFont/Helvetica/Encoding/WinAnsiEncoding>>",
                string.Format(CultureInfo.InvariantCulture, "<</Length {0}>>\nstream\n{1}\nendstream", Latin1(text.ToString()).Length, text)
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Latin1(pdf.ToString()).Length);
                pdf.AppendFormat(CultureInfo.InvariantCulture, "{0} 0 obj\n{1}\nendobj\n", i + 1, objects[i]);
            }
            int xref = Latin1(pdf.ToString()).Length;
            pdf.AppendFormat(CultureInfo.InvariantCulture, "xref\n0 {0}\n0000000000 65535 f \n", objects.Length + 1);
            foreach (var offset in offsets)
                pdf.AppendFormat(CultureInfo.InvariantCulture, "{0:D10} 00000 n \n", offset);
            pdf.AppendFormat(CultureInfo.InvariantCulture, "trailer\n<</Size {0}/Root 1 0 R>>\nstartxref\n{1}\n%%EOF\n", objects.Length + 1, xref);
            return Latin1(pdf.ToString());
        }

        private static byte[] Latin1(string text)
        {
            return Encoding.Latin1.GetBytes(text);
        }
    }
}
