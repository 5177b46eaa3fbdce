/*
 * Keeps the bar's state as bindable properties and pushes the shown flag to a view given through
 * Init. Setters always raise a change, even for an unchanged value; Destroy drops the view and
 * command.
 */
using System;
using System.Collections.Generic;
using AldeLin.Common.ViewModelController;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.Controls.NavigationBar
{
    /// <summary>
    /// The card's navigation bar (first, previous, next, last ...): its buttons and whether it is
    /// shown.
    /// </summary>
    public class NavigationBarViewModel : ViewModelBase
    {
        private bool _IsShown;
        private IList<MNMenuItem> _Items;
        private INavigationBarView _View;

        public NavigationBarViewModel(Action<MNMenuItem> toolbarCommand)
        {
            // Each tap a binding sends through this command calls the constructor's callback with
            // the tapped menu item.
            ToolbarCommand = new RelayCommand<MNMenuItem>(toolbarCommand);
        }

        public RelayCommand<MNMenuItem> ToolbarCommand { get; private set; }

        public bool IsShown
        {
            get => _IsShown;
            set
            {
                _IsShown = value;
                RaisePropertyChanged(nameof(IsShown));
            }
        }

        public IList<MNMenuItem> Items
        {
            get => _Items;
            set
            {
                _Items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public void Init(INavigationBarView view)
        {
            _View = view;
        }

        /// <summary>
        /// Brings the bar back to its shown or hidden state.
        /// </summary>
        public void ResetNavigationBar()
        {
            // Does nothing until Init has supplied a view, or after Destroy.
            _View?.ShowHidePanel(IsShown);
        }

        public void Destroy()
        {
            _View = null;
            // Bindings still reading ToolbarCommand get null from here on.
            ToolbarCommand = null;
            Cleanup();
        }
    }
}
