/*
 * Serializable colour with byte red, green, blue and alpha channels under an MNColor XML root. The
 * parameterless constructor lets XmlSerializer create instances, and another constructor copies an
 * MNColor's channels.
 */
using System.Xml.Serialization;

namespace AldeLin.ViewModelController
{
  [XmlRoot(ElementName = "MNColor")]
  public class MNColorXml
  {
    public byte R { get; set; }

    public byte G { get; set; }

    public byte B { get; set; }

    public byte A { get; set; }

    public MNColorXml()
    {
    }

    public MNColorXml(byte r, byte g, byte b, byte a)
    {
      R = r;
      G = g;
      B = b;
      A = a;
    }

    public MNColorXml(MNColor textColor)
    {
      R = textColor.R;
      G = textColor.G;
      B = textColor.B;
      A = textColor.A;
    }

  }
}
