/*
 * A view model for a shortcut list. Init turns the global shortcuts, and either the list or the
 * card shortcuts, into display rows with key text, and holds them in observable collections that
 * raise change notifications. When isCard is set, it also adds card-global rows. Clicks come in
 * through ShortcutCommand and go to the action set by SetAddOrRemoveShortcutClicked, so that
 * action must be set before the command runs. Destroy raises OnDestroy, then clears the action and
 * the collections.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AldeLin.Shortcut
{
    public class ShortcutViewModel : MNViewModelBase, IShortcutView
    {
        private bool _IsVisible;
        private ObservableCollection<ShortcutItems> _SCGlobalCollection;
        private ObservableCollection<ShortcutItems> _SCLocalCollection;
        private ObservableCollection<ShortcutItems> _SCLocalCollectionCardGlobal;

        public int Index { get; set; }
        public bool IsCard { get; set; }
        public string LocalTitle { get; set; }
        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                // A notification is raised only when the value actually changes, so setting the
                // same value again does nothing.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }
        public int ArrowVisible { get; set; }
        
        public ObservableCollection<ShortcutItems> SCGlobalCollection
        {
            get { return _SCGlobalCollection; }
            set
            {
                _SCGlobalCollection = value;
                RaisePropertyChanged("SCGlobalCollection");
            }
        }
        public ObservableCollection<ShortcutItems> SCLocalCollection
        {
            get { return _SCLocalCollection; }
            set
            {
                _SCLocalCollection = value;
                RaisePropertyChanged("SCLocalCollection");
            }
        }

        public ObservableCollection<ShortcutItems> SCLocalCollectionCardGlobal
        {
            get { return _SCLocalCollectionCardGlobal; }
            set
            {
                _SCLocalCollectionCardGlobal = value;
                RaisePropertyChanged("SCLocalCollectionCardGlobal");
            }
        }

        
        public RelayCommand<ShortcutItem> ShortcutCommand { get; set; }

        public event Action OnDestroy;

        /// <summary>
        /// This holds the callback passed to SetAddOrRemoveShortcutClicked and is cleared by
        /// Destroy.
        /// </summary>
        private Action<ShortcutItem> _ShortcutAction;
        public string AddImagePath { get; private set; }
        public string DeleteImagePath { get; private set; }

        public ShortcutViewModel()
        {
            ShortcutCommand = new RelayCommand<ShortcutItem>((param) =>
            {
                SetOrRemoveCommand(param);
            }, false);
        }

        public void SetOrRemoveCommand(ShortcutItem obj)
        {
            // The delegate is called without a null check. SetAddOrRemoveShortcutClicked must run
            // before this, and Destroy must not have run yet, or the call throws
            // NullReferenceException.
            _ShortcutAction(obj);
        }
        
        public void Init(string localTitle, List<ShortcutItem> globalShortcuts, List<ShortcutItem> listShortcuts, List<ShortcutItem> cardShortcuts, List<ShortcutItem> cardGlobalShortcuts, bool isCard, string addImagePath, string deleteImagePath)
        {
            // List shortcuts take priority. Card shortcuts are used only when listShortcuts is
            // null; if both are null, localShortcuts is null and the local section is hidden.
            var localShortcuts = (listShortcuts == null) ? cardShortcuts : listShortcuts;

            SCGlobalCollection = new ObservableCollection<ShortcutItems>();

            // globalShortcuts must not be null. Each entry becomes one row. An entry without a
            // ShortcutKey gets empty key text and HasValue false; otherwise the key text comes
            // from the platform's GetKeyText.
            for (int i = 0; i < globalShortcuts.Count; i++)
            {
                string keyText = globalShortcuts[i].ShortcutKey == null ? string.Empty :  MNPlatform.Inst.GetKeyText(globalShortcuts[i].ShortcutKey.Value);
                ShortcutItems shortcutItem = new ShortcutItems(globalShortcuts[i].VisibleValue, keyText, globalShortcuts[i], globalShortcuts[i].ShortcutKey != null);

                SCGlobalCollection.Add(shortcutItem);
            }
            // The collections are replaced on every call, so a second Init drops the old rows.
            SCLocalCollection = new ObservableCollection<ShortcutItems>();
            SCLocalCollectionCardGlobal = new ObservableCollection<ShortcutItems>();
            // The section is hidden only when there is no local list at all. An empty list still
            // makes it visible, with no rows. In the hidden branch, LocalTitle and Index keep
            // their previous values.
            if (localShortcuts != null)
            {
                for (int i = 0; i < localShortcuts.Count; i++)
                {
                    string keyText = localShortcuts[i].ShortcutKey == null ? string.Empty : MNPlatform.Inst.GetKeyText(localShortcuts[i].ShortcutKey.Value);
                    ShortcutItems shortcutItem = new ShortcutItems(localShortcuts[i].VisibleValue, keyText, localShortcuts[i], localShortcuts[i].ShortcutKey != null);

                    SCLocalCollection.Add(shortcutItem);
                }

                if (isCard)
                {
                    // cardGlobalShortcuts is read only when isCard is true and localShortcuts is
                    // not null, and it must not be null in that case.
                    for (int i = 0; i < cardGlobalShortcuts.Count; i++)
                    {
                        string keyText = cardGlobalShortcuts[i].ShortcutKey == null ? string.Empty : MNPlatform.Inst.GetKeyText(cardGlobalShortcuts[i].ShortcutKey.Value);
                        ShortcutItems shortcutItem = new ShortcutItems(cardGlobalShortcuts[i].VisibleValue, keyText, cardGlobalShortcuts[i], cardGlobalShortcuts[i].ShortcutKey != null);

                        SCLocalCollectionCardGlobal.Add(shortcutItem);
                    }
                }
                LocalTitle = localTitle;
                Index = 1;
                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }

            // These values are set in both branches, whether or not local shortcuts exist.
            IsCard = isCard;
            AddImagePath = addImagePath;
            DeleteImagePath = deleteImagePath;
        }

        public void SetAddOrRemoveShortcutClicked(Action<ShortcutItem> shortcutAction)
        {
            _ShortcutAction = shortcutAction;
        }

        public override void Destroy()
        {
            base.Destroy();
            // Subscribers run before the collections are cleared, so they can still read them.
            if (OnDestroy != null)
                OnDestroy();
            // Removing the subscribers means a second Destroy does not call them again.
            OnDestroy = null;
            _ShortcutAction = null;
            // The setter raises a change notification, so bound views drop their rows.
            SCLocalCollection = null;
            this._SCLocalCollection = null;
            SCGlobalCollection = null;
            this._SCGlobalCollection = null;
            SCLocalCollectionCardGlobal = null;
            this._SCLocalCollectionCardGlobal = null;

        }
    }

    /// <summary>
    /// One display row: the visible name, the key text, the source ShortcutItem, and whether a key
    /// is assigned.
    /// </summary>
    public class ShortcutItems
    {
        public string ShortcutName { get; set; }
        public string ShortcutKey { get; set; }
        public ShortcutItem ShortcutItem { get; set; }
        public bool HasValue { get; set; }

        public ShortcutItems(string name, string key, ShortcutItem item, bool hasValue)
        {
            ShortcutName = name;
            ShortcutKey = key;
            ShortcutItem = item;
            HasValue = hasValue;
        }
    }
}
