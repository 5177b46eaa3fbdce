using System;

namespace AldeLin.WebService.Exceptions
{
    /// <summary>
    /// The HTML body received instead of the expected reply becomes the exception message.
    /// </summary>
    public class HtmlException : Exception
    {
        public HtmlException(string html) : base(html) { }
    }
}
