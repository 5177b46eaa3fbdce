/*
 * XML forms of list and card styles. List styles keep the alternating color, first column share,
 * multi-line flag and a font styles string. Card styles keep caption, value and group font
 * strings.
 */
using System.Xml.Serialization;
using AldeLin.ViewModelController;

namespace AldeLin.Style
{
    public class ListStyleXml
    {
        public MNColorXml AlternatingColor { get; set; }
        public int FirstColumnPercentage { get; set; }
        public bool AllowMultiLine { get; set; }     
        public string FontStyles { get; set; }
    }

    public class CardStyleXml
    {       
        public string CaptionFont { get; set; }
        public string ValueFont { get; set; }
        public string GroupFont { get; set; }
    }
}
