using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace AldeLin.Utils
{
    /// <summary>
    /// Shows an HTML text as plain text in a read-only box: line and paragraph ends become new
    /// lines, the other tags are dropped and entities decoded. There is no browser control here.
    /// </summary>
    public class HtmlControl : MNUserControl, IHtmlView
    {
        private TextBox _Text;

        public HtmlControl()
        {
            _Text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            Controls.Add(_Text);
        }

        public void Init(string html)
        {
            string text = Regex.Replace(html ?? string.Empty, @"<\s*(br|/p|/div|/li|/tr|/h\d)\s*/?>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            _Text.Text = WebUtility.HtmlDecode(text).Trim();
        }
    }
}
