/*
 * View model for a list of login configurations whose callbacks come from the host rather than
 * being built in. The constructor wires the UI commands, and Init then stores the host callbacks
 * and flags. SetConfigurations fills Items, and each command forwards either the tapped row's Name
 * or a bare button click to the matching callback, so Init must run before any command fires.
 * Destroy notifies OnDestroy subscribers once and then drops every stored callback.
 */
using GalaSoft.MvvmLight.Command;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AldeLin.Login
{    
    public class LoginConfigurationListViewModel : ProgressViewModelBase, ILoginConfigurationListView
    {
        /// <summary>
        /// Host callbacks, left unset by the constructor, assigned in Init and cleared in Destroy.
        /// </summary>
        Action<string> _OnSelectedAction;
        Action<string> _OnEditedAction;
        Action _OnNewAction;
        Action _OnImportAction;
        Action _ImportFromQRCodeAction;
        public event Action OnDestroy;
        ObservableCollection<LoginConfigurationRow> _Items;
        public RelayCommand<LoginConfigurationRow> SelectedCommand { get; set; }
        public RelayCommand<LoginConfigurationRow> EditedCommand { get; set; }
        public RelayCommand NewButtonCommand { get; set; }
        public RelayCommand ImportButtonCommand { get; set; }
        public RelayCommand ImportFromQRCodeButtonCommand { get; set; }
        public LoginConfigurationRow SelectedItem { get; set; }
        public ObservableCollection<LoginConfigurationRow> Items
        {
            get => _Items;
            // Raises the change notification so a bound list picks up each new collection that
            // SetConfigurations assigns.
            set { _Items = value; RaisePropertyChanged("Items"); }
        }
        
        public double Height
        {
            get
            {
                // This is to avoid that the Connection control will spread to take all space.
                // On iOS this is needed. On Android this is not needed, but it works also there.
                if (MNPlatform.Inst.PlatformType == Utils.MNPlatformType.iOS)
                    return Double.NaN;

                // This value must be smaller than the actual height on the iPhone (667, http://iosres.com/)
                return 600;
            }
        }
        
        public bool IsImportEnabled { get; private set; }
        public bool IsQRSupported { get; private set; }
        public string EditIconPath { get; private set; }

        public LoginConfigurationListViewModel()
        {
            this.SelectedCommand = new RelayCommand<LoginConfigurationRow>(OnSelectedCommand);
            this.EditedCommand = new RelayCommand<LoginConfigurationRow>(OnEditedCommand);
            this.NewButtonCommand = new RelayCommand(OnNewButtonClicked);
            this.ImportButtonCommand = new RelayCommand(OnImportButtonClicked);
            this.ImportFromQRCodeButtonCommand = new RelayCommand(OnImportFromQRCodeButtonClicked);
        }

        /// <summary>
        /// Stores every callback and flag in one call. Unlike Items, these properties raise no
        /// change notification, so they should be set before the view binds to them.
        /// </summary>
        public void Init(Action onNewAction, Action onImportAction, Action<string> selectedAction, Action<string> editedAction, bool isImportEnabled, bool isQRSupported, Action importFromQRCodeAction, string editIconPath)
        {
            this._OnImportAction = onImportAction;
            this._OnNewAction = onNewAction;
            this._OnSelectedAction = selectedAction;
            this._OnEditedAction = editedAction;
            this.IsImportEnabled = isImportEnabled;
            this.IsQRSupported = isQRSupported;
            this._ImportFromQRCodeAction = importFromQRCodeAction;
            this.EditIconPath = editIconPath;
        }

        /// <summary>
        /// Replaces only the icon path, keeping every callback Init stored, and raises no change
        /// notification either.
        /// </summary>
        public void ResetEditIconPath(string editIconPath)
        {
            this.EditIconPath = editIconPath;
        }

        /// <summary>
        /// Copies the rows into a fresh ObservableCollection and assigns it once. This fires a
        /// single Items notification instead of one per row, and later changes to the passed list
        /// do not reach Items. An empty list gives an empty collection.
        /// </summary>
        public void SetConfigurations(List<LoginConfigurationRow> configurations)
        {
            var filterIcon = new ObservableCollection<LoginConfigurationRow>();
            foreach (var row in configurations)
                filterIcon.Add(row);
            this.Items = filterIcon;
        }

        /// <summary>
        /// Passes only the row's Name to the host, so a null row or a call before Init throws here.
        /// </summary>
        public void OnSelectedCommand(LoginConfigurationRow filterItem)
        {
            _OnSelectedAction(filterItem.Name);
        }

        public void OnEditedCommand(LoginConfigurationRow filterItem)
        {
            _OnEditedAction(filterItem.Name);
        }

        void OnImportFromQRCodeButtonClicked()
        {
            ActionHelper.Call(_ImportFromQRCodeAction);
        }

        void OnNewButtonClicked()
        {
            _OnNewAction();
        }

        void OnImportButtonClicked()
        {
            _OnImportAction();
        }

        /// <summary>
        /// The base teardown runs first, then subscribers are invoked. Clearing OnDestroy
        /// afterwards means a second Destroy call notifies nobody.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            OnDestroy = null;
            _OnImportAction = null;
            _OnNewAction = null;
            _OnEditedAction = null;
            _OnSelectedAction = null;
            _ImportFromQRCodeAction = null;
            this.ImportFromQRCodeButtonCommand = null;
        }
    }
}
