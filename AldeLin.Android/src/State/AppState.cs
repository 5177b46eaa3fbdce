/*
 * Gathers session, login, pages and message-box state, plus modal dialogs keyed by int. XmlIgnore
 * keeps ModalDialogs out of XML serialization. That leaves ModalDialogsProxy, which has a setter,
 * to carry the dialogs, and ModalDialogs is built lazily from the proxy on its first read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using AldeLin.Common.Collections.Generic;
using AldeLin.Common.Utils;

namespace AldeLin.State
{
    public class AppState
    {
        private Dictionary<int, ModalDialogState> _ModalDialogs;
        private DictionaryProxy<int, ModalDialogState> _ModalDialogsProxy;

        public SessionState Session { get; set; }
        public bool LoggedIn { get; set; }
        public PagesState Pages { get; set; }
        public MessageBoxState MessageBox { get; set; }

        [XmlIgnore]
        public Dictionary<int, ModalDialogState> ModalDialogs
        {
            get
            {
                if (_ModalDialogs == null)
                {
                    // The dictionary is built only once. If the proxy is assigned after
                    // ModalDialogs has first been read, the assigned contents never reach this
                    // dictionary.
                    _ModalDialogs = (_ModalDialogsProxy == null) ? new Dictionary<int, ModalDialogState>() : _ModalDialogsProxy.ToDictionary();
                }

                return _ModalDialogs;
            }           

        }

        public DictionaryProxy<int, ModalDialogState> ModalDialogsProxy
        {
            get
            {
                if (_ModalDialogsProxy == null)
                {
                    // Reading the proxy first also creates ModalDialogs, as an empty dictionary
                    // when no proxy was set.
                    _ModalDialogsProxy = new DictionaryProxy<int, ModalDialogState>(ModalDialogs);
                }

                return _ModalDialogsProxy;
            }
            set
            {
                _ModalDialogsProxy = value;
            }
        }
    }
}
