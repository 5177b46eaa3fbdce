using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using AldeLin.List;
using AldeLin.RFID;
using AldeLin.Utils;

namespace AldeLin.Controls.RFIDVisibilityBar
{
    public class RFIDVisibilityViewModel : ViewModelBase
    {
        #region Private variables
        private bool _IsShown;
        private ObservableCollection<RFIDVisibilityMenuItem> _Items;
        
        /// <summary>
        /// Raised by ChangeVisibility with the current IsShown value and whether the change should
        /// animate; it is a public field, so any holder can replace or clear it.
        /// </summary>
        public Action<bool, bool> ShownChanged;
        
        private Action<RFIDItemStatus> _RfidIconClickAction;
        #endregion
        
        #region Public Properties Menu
        public bool IsShown
        {
            get => _IsShown;
            set
            {
                // The notification is skipped when the value is unchanged, so a repeated set
                // raises nothing.
                if (value == _IsShown)
                    return;
                
                _IsShown = value;
                RaisePropertyChanged(nameof(IsShown));
            }
        }
        public ObservableCollection<RFIDVisibilityMenuItem> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
        
        public RelayCommand<RFIDVisibilityMenuItem> RFIDIconCommand { get; set; }

        #endregion

        #region constructor
        
        public RFIDVisibilityViewModel()
        {
            // Starts with an empty collection, so Items is not null before Init runs.
            Items = new ObservableCollection<RFIDVisibilityMenuItem>();
            RFIDIconCommand = new RelayCommand<RFIDVisibilityMenuItem>(OnRFIDClicked);
        }

        #endregion

        #region Command implementation

        private void OnRFIDClicked(RFIDVisibilityMenuItem obj)
        {
            // Forwards the tapped item's VisibiltyType to the callback stored by Init; clicks
            // before Init pass the null callback.
            ActionHelper.Call(_RfidIconClickAction, obj.VisibiltyType);
        }

        #endregion

        public void Init(Action<RFIDItemStatus> rfidIconClickAction, List<RFIDVisibilityMenuItem> items)
        {
            _RfidIconClickAction = rfidIconClickAction;
            // The new collection copies the list, so later changes to the passed list are not seen
            // by the view.
            Items = new ObservableCollection<RFIDVisibilityMenuItem>(items);
        }

        public void ChangeVisibility(bool show, bool withAnimation)
        {
            IsShown = show;
            // Fires even when IsShown did not change, unlike the property notification.
            ShownChanged?.Invoke(IsShown, withAnimation);
        }

        public void UpdateItem(RFIDVisibilityMenuItem item)
        {
            // The item argument is not used; raising Items makes bindings re-read the whole
            // collection.
            RaisePropertyChanged(nameof(Items));
        }

        public void UpdateItems(List<RFIDVisibilityMenuItem> items)
        {
            Items = new ObservableCollection<RFIDVisibilityMenuItem>(items);
            RaisePropertyChanged(nameof(Items));
        }
        public void Destroy()
        {
            // Dropping the callbacks lets the view and its owner be released; the command is null
            // afterwards.
            ShownChanged = null;
            _RfidIconClickAction = null;
            RFIDIconCommand = null;
        }
    }
}
