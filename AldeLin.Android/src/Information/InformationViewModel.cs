/*
 * View model with a checked flag and two button commands that forward to caller-supplied
 * callbacks. The commands stay null until Init creates them. Destroy notifies subscribers, then
 * clears the event and both commands.
 */
using System;
using AldeLin.Common.ViewModelController;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.Information
{
    public class InformationViewModel : MNViewModelBase, IInformationView
    {
        public event Action OnDestroy;
        
        public RelayCommand WebButtonCommand { get; set; }
        public RelayCommand EmailButtonCommand { get; set; }

        Action _WebClicked;
        Action _EmailClicked;

        bool _IsChecked;
        public bool IsChecked
        {
            get => _IsChecked;
            // Raises a change notification on every assignment, even when the value is unchanged.
            set { _IsChecked = value; RaisePropertyChanged("IsChecked"); }
        }

        /// <summary>
        /// Either callback may be null, since the command handlers invoke them with ?.Invoke.
        /// </summary>
        public void Init(bool isChecked, Action webClicked, Action emailClicked)
        {
            WebButtonCommand = new RelayCommand(OnWebButtonCommand);
            EmailButtonCommand = new RelayCommand(OnEmailButtonCommand);
            _WebClicked = webClicked;
            _EmailClicked = emailClicked;
            IsChecked = isChecked;
        }

        public void OnWebButtonCommand() => _WebClicked?.Invoke();
        public void OnEmailButtonCommand() => _EmailClicked?.Invoke();

        public override void Destroy()
        {
            base.Destroy();
            OnDestroy?.Invoke();
            // Clearing the event after invoking it means a second Destroy call does not notify the
            // same subscribers again.
            OnDestroy = null;
            WebButtonCommand = null;
            EmailButtonCommand = null;
        }
    }
}
