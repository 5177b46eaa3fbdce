/*
 * Stores per-page UI state: list and card states keyed by integer, plus sync, home and focus
 * indices. Each dictionary has a serializable proxy twin, because the dictionaries themselves are
 * excluded from XML. After deserialization the setter fills the proxy, and the first read of the
 * dictionary builds it from that proxy.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using AldeLin.Common.Utils;

namespace AldeLin.State
{
    public class PagesState
    {
        /// <summary>
        /// Dictionaries are ignored by the serializer; their contents reach XML only through
        /// `ListsProxy`.
        /// </summary>
        [XmlIgnore]
        public Dictionary<int, ListState> Lists
        {
            get
            {
                // Built once. Any proxy assigned after this first read is not reflected here, so
                // deserialization must finish before `Lists` is touched.
                if(_Lists==null)
                {
                    _Lists = null == _ListsProxy ? new Dictionary<int, ListState>() : _ListsProxy.ToDictionary();
                }
                return _Lists;
            }
        }

        private Dictionary<int, ListState> _Lists;

        private DictionaryProxy<int, ListState> _ListsProxy;
        public DictionaryProxy<int, ListState> ListsProxy
        {
            get
            {
                // On save the proxy is created from the current `Lists`. Reading this first also
                // forces `Lists` into existence.
                if(_ListsProxy==null)
                {
                    _ListsProxy = new DictionaryProxy<int, ListState>(Lists);
                }
                return _ListsProxy;
            }

            set { _ListsProxy = value; }
        }

        [XmlIgnore]
        public Dictionary<int, CardState> Cards
        {
            get
            {
                if (_Cards == null)
                {
                    _Cards = null == _CardsProxy ? new Dictionary<int, CardState>() : _CardsProxy.ToDictionary();
                }
                return _Cards;
            }
        }

        private Dictionary<int, CardState> _Cards;

        private DictionaryProxy<int, CardState> _CardsProxy;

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

            // The serializer sets this during load; the `Cards` getter later converts it.
            set { _CardsProxy = value; }
        }

        public SynchronizationState SynchronizationState {get;set;}

        public HomeState HomeState { get; set; }

        public int SelectedIndex { get; set; }

        public int FirstVisibleIndex { get; set;}

        public int LastUserSetBarcodeFocusPageIndex { get; set; }

        public int CurrentFocusedPageIndex { get; set; }

        public int LastUserSetFocusedPageIndex { get; set; }
    }

    public class HomeState
    {
        public int FocusedRowIndex { get; set; }
    }
}
