/*
 * Holds the saved state of open list and card pages keyed by int, along with synchronization,
 * home, focus and full-screen state. Each dictionary is an XML-ignored property paired with a
 * DictionaryProxy that the serializer writes and reads. The dictionary is built lazily from a
 * proxy that has already been assigned, or is left empty if there is none. The proxy getter in
 * turn builds a proxy from the dictionary.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using AldeLin.Common.Utils;

namespace AldeLin.State
{
  public class PagesState
  {
    private Dictionary<int, ListState> _Lists;
    private DictionaryProxy<int, ListState> _ListsProxy;

    private Dictionary<int, CardState> _Cards;
    private DictionaryProxy<int, CardState> _CardsProxy;

    /// <summary>
    /// XmlSerializer cannot handle Dictionary, so this property is skipped and ListsProxy carries
    /// the data into the XML.
    /// </summary>
    [XmlIgnore]
    public Dictionary<int, ListState> Lists
    {
      get
      {
        if (_Lists == null)
        {
          // This is built only once, so a proxy assigned after the first read of Lists is never
          // copied into it.
          _Lists = _ListsProxy == null ? new Dictionary<int, ListState>() : _ListsProxy.ToDictionary();
        }
        return _Lists;
      }
    }
    public DictionaryProxy<int, ListState> ListsProxy
    {
      get
      {
        if (_ListsProxy == null)
        {
          // Reading the proxy first forces Lists to exist, creating an empty dictionary if neither
          // field is set yet.
          _ListsProxy = new DictionaryProxy<int, ListState>(Lists);
        }
        return _ListsProxy;
      }
      set
      {
        _ListsProxy = value;
      }
    }

    [XmlIgnore]
    public Dictionary<int, CardState> Cards
    {
      get
      {
        if (_Cards == null)
        {
          // Uses the same one-time lazy build as Lists.
          _Cards = _CardsProxy == null ? new Dictionary<int, CardState>() : _CardsProxy.ToDictionary();
        }
        return _Cards;
      }
    }
    public DictionaryProxy<int, CardState> CardsProxy
    {
      get
      {
        if (_CardsProxy == null)
        {
          _CardsProxy = new DictionaryProxy<int, CardState>(Cards);
        }
        return _CardsProxy;
      }
      set
      {
        _CardsProxy = value;
      }
    }

    public SynchronizationState SynchronizationState { get; set; }
    public HomeState HomeState { get; set; }
    public FocusState FocusState { get; set; }

    public int? FullScreenPageIndexV { get; set; }
  }
}
