/*
 * Holds the application state as one object tree: the session, a login flag, pages, the message
 * box, and modal dialogs keyed by integer. The modal dialogs exist in two linked forms, an
 * XML-ignored dictionary for code and a proxy property for serialization. Each form is built
 * lazily from the other on its first read.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Common.Utils;
using AldeLin.List;
using AldeLin.Offline;
using AldeLin.Common;

namespace AldeLin.State
{
    public class AppState
    {
        public const int CURRENT_VERSION = 6;
        public int Version { get; set; }

        public SessionState Session { get; set; }
        public bool LoggedIn { get; set; }
        public PagesState Pages { get; set; }
        public MessageBoxState MessageBox { get; set; }
        private Dictionary<int, ModalDialogState> _ModalDialogs;
        [System.Xml.Serialization.XmlIgnore]
        public Dictionary<int, ModalDialogState> ModalDialogs
        {
            get
            {
                // The dictionary is built once, on first read. It comes from the proxy when one
                // was assigned, otherwise it starts empty. A proxy assigned afterwards does not
                // refresh it.
                if (_ModalDialogs == null)
                {
                    _ModalDialogs = _ModalDialogsProxy == null ? new Dictionary<int, ModalDialogState>() : _ModalDialogsProxy.ToDictionary();
                }
                return _ModalDialogs;
            }
        }
        private DictionaryProxy<int, ModalDialogState> _ModalDialogsProxy;
        public DictionaryProxy<int, ModalDialogState> ModalDialogsProxy
        {
            get
            {
                // With no proxy yet, one is created over ModalDialogs. That read creates an empty
                // dictionary if neither form exists.
                if (_ModalDialogsProxy == null)
                {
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
