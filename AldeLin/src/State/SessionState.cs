/*
 * Captures the session for a later restore: offline flag, connection mode, query id, user info
 * pairs, login configuration, general settings and feature list. UserInfos uses the same lazy
 * dictionary-and-proxy pair as the page state, and only the proxy is written to XML.
 * CreateAppState fills this object when saving, and RestoreSession copies it back into the live
 * session.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using AldeLin.Common.Utils;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.State
{
  public class SessionState
  {
    public bool IsOffline { get; set; }
    public CurrentConnectionMode CurrentConnectionMode { get; set; }
    public string QueryId { get; set; }

    private Dictionary<string, string> _UserInfos;
    private DictionaryProxy<string, string> _UserInfosProxy;

    /// <summary>
    /// Dictionary cannot be serialized by XmlSerializer, so UserInfosProxy is what actually gets
    /// saved.
    /// </summary>
    [XmlIgnore]
    public Dictionary<string, string> UserInfos
    {
      get
      {
        if (_UserInfos == null)
        {
          // Once built, this dictionary is not refreshed by a later assignment of UserInfosProxy.
          _UserInfos = _UserInfosProxy == null ? new Dictionary<string, string>() : _UserInfosProxy.ToDictionary();
        }
        return _UserInfos;
      }
    }
    public DictionaryProxy<string, string> UserInfosProxy
    {
      get
      {
        if (_UserInfosProxy == null)
        {
          _UserInfosProxy = new DictionaryProxy<string, string>(UserInfos);
        }
        return _UserInfosProxy;
      }
      set
      {
        _UserInfosProxy = value;
      }
    }

    public LoginConfiguration LoginConfiguration { get; set; }
    public GeneralSetting GeneralSetting { get; set; }

    public List<MNFeature> Features { get; set; }
  }
}
